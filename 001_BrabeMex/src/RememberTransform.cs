using UnityEngine;

/// <summary>
/// Remembers where its object starts (parent, local position, rotation and scale) and puts it
/// back there on <see cref="ResetToInitial"/>, stopping any motion of its rigidbody.
/// With <see cref="forceParentInit"/> the object is also put back under the parent it started
/// under (a tool taken off a belt goes back onto the belt); otherwise it keeps its current parent
/// and returns to the world pose it started at.
/// </summary>
public class RememberTransform : MonoBehaviour
{
    public bool forceParentInit;

    private Transform initialParent;
    private Vector3 initialPosition, initialLocalPosition, initialLocalScale;
    private Quaternion initialRotation, initialLocalRotation;
    private Rigidbody body;

    private void Awake()
    {
        Transform t = transform;
        initialParent = t.parent;
        initialPosition = t.position;
        initialRotation = t.rotation;
        initialLocalPosition = t.localPosition;
        initialLocalRotation = t.localRotation;
        initialLocalScale = t.localScale;
        body = GetComponent<Rigidbody>();
    }

    public void ResetToInitial()
    {
        Transform t = transform;
        if (forceParentInit)
        {
            if (t.parent != initialParent)
                t.SetParent(initialParent, false);
            t.SetLocalPositionAndRotation(initialLocalPosition, initialLocalRotation);
            t.localScale = initialLocalScale;
        }
        else
        {
            t.SetPositionAndRotation(initialPosition, initialRotation);
        }

        if (body != null && !body.isKinematic)
        {
            body.linearVelocity = Vector3.zero;
            body.angularVelocity = Vector3.zero;
        }
    }
}
