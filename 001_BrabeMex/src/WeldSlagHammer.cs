/*
 * Hammer that removes weld slag when a networked-held hit on a weldable object lands near one of
 * that object's slag points. When the last point is gone, it moves the object's station to its
 * next step.
 */
using Autohand;
using UnityEngine;
using UnityEngine.Events;
using BrabeMex.Misc;

public class WeldSlagHammer : MonoBehaviour
{
    [SerializeField] private Weld.Tool tool;
    [SerializeField] Transform rayPoint;
    private GrabbableNetworkController _grabbable;
    public UnityEvent onHitSlag;

    private void Awake()
    {
        TryGetComponent(out _grabbable);
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Ignores collisions unless a grabbable controller exists and reports the hammer as held.
        if (!_grabbable || !_grabbable.IsHeldNetworked)
            return;

        if (!collision.collider.gameObject.IsTaggedAs("weldable"))
            return;

        WeldableObject weldableObject = collision.collider.gameObject.GetComponentInParent<WeldableObject>();
        if (!weldableObject)
            return;

        // Only works on hit not constantly applying like the grinder
        if (collision.impulse.magnitude > 0)
        {
            LookForSlag(weldableObject);
        }

    }

    void LookForSlag(WeldableObject obj)
    {
        RaycastHit hitInfo;
        // Ray length is 0.15 units from the ray point, so only contact right at the hammer head
        // counts.
        if (!Physics.Raycast(rayPoint.position, rayPoint.forward, out hitInfo, 1.5f / 10f))
        {
            return;
        }

        if (hitInfo.transform.gameObject != obj.gameObject ||
            obj.SlagPoints == null ||
            obj.SlagPoints.Count == 0)
        {
            return;
        }

        // The hit point is moved into the object's local space, because slag points are compared
        // there.
        Vector3 localHitPoint = obj.transform.InverseTransformPoint(hitInfo.point);
        foreach (var slag in obj.SlagPoints)
        {
            // Removes only the first slag point within 0.1 local units, and the break stops the
            // loop right after the list changes.
            if (Vector3.Distance(localHitPoint, slag) < 0.1f)
            {
                obj.SlagPoints.Remove(slag);
                onHitSlag.Invoke();
                break;
            }
        }

        // Runs after every raycast hit on the object, whether or not any slag was removed.
        obj.StartAndEndReset();
        if (obj.SlagPoints.Count == 0)
            obj.station.NextStep();
    }
}
