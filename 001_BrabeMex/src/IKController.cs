/*
 * Abstract base for rig controllers: subclasses implement SetRigReferences to bind the head
 * target, optional hand targets and an optional player.
 */
using Autohand;
using UnityEngine;

public abstract class IKController : MonoBehaviour
{
    public Transform rigHeadTransform;

    public Transform headsetTransform;

    internal bool isLocal;
    internal bool configured;

    public abstract void SetRigReferences(Transform headTarget, Transform leftHandTarget = null, Transform rightHandTarget = null, AutoHandPlayer autoHandPlayer = null);
}
