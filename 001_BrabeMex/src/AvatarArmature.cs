using UnityEngine;

/// <summary>
/// A simple component used to reference the avatars armature and its children transforms.
/// </summary>
public class AvatarArmature : MonoBehaviour
{
    public Transform shoulder_L;
    public Transform shoulder_R;

    public Transform arm_L;
    public Transform arm_R;

    public Transform forearm_L;
    public Transform forearm_R;

    public Transform trap_L;
    public Transform trap_R;

    public Transform palm_L;
    public Transform palm_R;

    public Transform forearmadjust_L;
    public Transform forearmadjust_R;

    public Transform head;
    public Transform neck;
}
