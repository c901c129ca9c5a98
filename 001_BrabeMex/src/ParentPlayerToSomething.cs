/*
 * Freezes and releases the Autohand player's physics body. ParentPlayer turns gravity off and
 * makes the body kinematic so physics stops moving it, and UnparentPlayer turns both back on; both
 * methods appear as inspector buttons.
 */
using NaughtyAttributes;
using UnityEngine;

public class ParentPlayerToSomething : MonoBehaviour
{
    [SerializeField]
    private Transform parentToThis;

    private Transform originalParent;

    [SerializeField]
    private bool parentOnAvatarCreated;
    [SerializeField]
    private bool resetParentTransformOnUnparent;

    private Vector3 originalParentPosition;
    private Quaternion originalParentRotation;

    [Button]
    public void ParentPlayer()
    {
        Autohand.AutoHandPlayer.Instance.body.useGravity = false;
        Autohand.AutoHandPlayer.Instance.body.isKinematic = true;
    }

    [Button]
    public void UnparentPlayer()
    {
        Autohand.AutoHandPlayer.Instance.body.useGravity = true;
        Autohand.AutoHandPlayer.Instance.body.isKinematic = false;
    }
}
