/*
 * Shared grab types: grab direction modes, magnet polarity, finger and joint indices, pose slots,
 * a per-finger weight, the grabbable event contract, timed velocity samples and a stab delegate.
 */
using UnityEngine;

namespace Autohand
{
    public enum GrabType
    {
        HandToGrabbable, GrabbableToHand, InstantGrab
    }

    public enum MagnetEffect {
        Attractive, Repulsive
    }

    public enum FingerEnum
    {
        /// <summary>
        /// none is -1, so the five real fingers run from 0 to 4 and none stays outside that range.
        /// </summary>
        none = -1,
        index = 0,
        middle = 1,
        ring = 2,
        pinky = 3,
        thumb = 4
    }

    public enum FingerJointEnum
    {
        knuckle, middle, distal, tip
    }

    public enum FingerPoseEnum
    {
        /// <summary>
        /// TotalPoses comes last, so its value 4 equals the count of poses before it.
        /// </summary>
        Open, Closed, PinchOpen, PinchClosed, TotalPoses
    }

    //? Holds data on finger angle of certain finger joint
    [System.Serializable]
    public struct FingerMask
    {
        public FingerEnum finger;
        public float weight; //between 0-1
    }

    public interface IGrabbableEvents
    {
        void OnHighlight(Hand hand);
        void OnUnhighlight(Hand hand);
        void OnGrab(Hand hand);
        void OnRelease(Hand hand);
        bool CanGrab(Hand hand);
        Grabbable GetGrabbable();
    }

    [System.Serializable]
    public struct VelocityTimePair
    {
        public float time;
        public Vector3 velocity;
    }

    public delegate void StabEvent(Stabber stabber, Stabbable stab);
}
