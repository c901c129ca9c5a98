/*
 * Enumerations for hand setup: handedness, snap or smooth rotation, animation endpoints, movement
 * model, grab pose and grab direction, what drives held animation, and distance-grab motion.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.XR;
using UnityEngine.XR.Management;
using UnityEngine.XR.Interaction.Toolkit;

namespace Autohand {
    public enum HandType {
        both, right, left, none
    }

    public enum RotationType {
        snap, smooth
    }

    public enum AnimationPoint {
        start, end
    }

    public enum HandMovementType {
        Legacy, Forces
    }

    public enum HandGrabPoseType {
        Grab, Pinch
    }

    public enum HandGrabType {
        Default, HandToGrabbable, GrabbableToHand
    }

    public enum HeldAnimationDriver {
        squeeze, grip, custom
    }

    public enum DistanceGrabType {
        Velocity, Linear
    }
}
