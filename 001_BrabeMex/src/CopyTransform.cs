/*
 * Moves this object onto another transform's pose (CopyTo) or pushes its own pose onto another
 * transform (CopyFrom), copying position, rotation and scale each only when its flag is set.
 */
using UnityEngine;
using UnityEngine.Serialization;

[ExecuteAlways]
public class CopyTransform : MonoBehaviour
{
    [SerializeField] private Transform[] transforms;
    [SerializeField] private bool copyPosition = true;
    [SerializeField] private bool copyRotation = true;
    [SerializeField] private bool copyScale = true;

    public void CopyTo(int index)
    {
        // An index outside the array is ignored without error: with three transforms, CopyTo(3)
        // and CopyTo(-1) do nothing.
        if (index < 0) return;
        if (index >= transforms.Length) return;

        if (copyPosition) transform.position = transforms[index].position;
        if (copyRotation) transform.rotation = transforms[index].rotation;
        // Position and rotation are copied in world space but scale as localScale, so under
        // differently scaled parents the visible size can differ.
        if (copyScale) transform.localScale  = transforms[index].localScale;
    }
    public void CopyTo(Transform _transform)
    {
        if (copyPosition) transform.position = _transform.position;
        if (copyRotation) transform.rotation = _transform.rotation;
        if (copyScale) transform.localScale  = _transform.localScale;
    }
    public void CopyFrom(Transform _transform)
    {
        if (copyPosition) _transform.position = transform.position;
        if (copyRotation) _transform.rotation = transform.rotation;
        if (copyScale) _transform.localScale  = transform.localScale;
    }
    public void CopyFrom(Collider col) => CopyFrom(col.attachedRigidbody.transform);
}
