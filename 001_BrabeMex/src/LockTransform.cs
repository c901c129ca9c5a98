/*
 * Pins an object in place. ForceTransform makes the given object's Rigidbody kinematic, moves this
 * component's own transform to the force position, raises ForcedToPosition and turns the given
 * object toward the look target. ReleaseTransform restores physics on the remembered Rigidbody and
 * forgets it.
 */
using UnityEngine;
using UnityEngine.Events;

public class LockTransform : MonoBehaviour
{ 
    [Header("Locations")]
    [SerializeField] private Transform lookHere;
    [SerializeField] private Transform forcePosition;

    [Space]
    public UnityEvent ForcedToPosition;
    public UnityEvent ReleasedFromPosition;

    private Rigidbody rBody;

    public void ForceTransform(Transform _transform)
    {
        _transform.TryGetComponent<Rigidbody>(out rBody);

        if (rBody != null)
            rBody.isKinematic = true;

        transform.position = forcePosition.position;

        ForcedToPosition?.Invoke();

        _transform.LookAt(lookHere);
    }
    public void ReleaseTransform()
    {
        if (rBody != null)
            rBody.isKinematic = false;

        ReleasedFromPosition?.Invoke();

        rBody = null;
    }
}
