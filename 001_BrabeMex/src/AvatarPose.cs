/*
 * Asset describing a controller avatar pose: a pose id, plus whether the pointing and thumbs-up
 * gestures are allowed. Editable in the inspector and read-only to code.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New AvatarPose", menuName = "ScriptableObjects/ControllerAvatar", order = 0)]
public class AvatarPose : ScriptableObject
{

    [SerializeField]
    private bool m_allowPointing;
    [SerializeField]
    private bool m_allowThumbsUp;
    [SerializeField]
    private AvatarPoseId m_poseId;

    public bool AllowPointing => m_allowPointing;
    public bool AllowThumbsUp => m_allowThumbsUp;
    public AvatarPoseId PoseId => m_poseId;
}
