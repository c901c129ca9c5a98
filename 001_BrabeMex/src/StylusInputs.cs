/*
 * Snapshot of one stylus's readings: float tip and middle values, button flags, an inking pose,
 * and active, hand and dock state.
 */
using UnityEngine;

public struct StylusInputs
{
    public float tip_value;
    public bool cluster_front_value;
    public float cluster_middle_value;
    public bool cluster_back_value;
    public bool cluster_back_double_tap_value;
    public bool any;
    public Pose inkingPose;
    public bool isActive;
    public bool isOnRightHand;
    public bool docked;
}
