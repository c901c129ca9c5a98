/*
 * Holds per-hand transform references read by AutohandVRIKInitializer for offsets and avatar
 * bones.
 */
using UnityEngine;

public class HeadHandComponentOffset : MonoBehaviour
{
    public Transform handComponentOffset;
    public Transform thisHandOffset;
    [Tooltip("Only right hands reference is used")]
    public Transform headOffset;
    public Transform neckBone;
    public Transform jawBone;
    public Transform head;
}
