/*
 * Snaps a dropped object onto a surface in front of it, or returns it to where it was grabbed.
 * Grabbed saves the pose, makes the body non-kinematic and detaches. Dropped box-casts forward,
 * picks a target and calls Attach, which aligns the object to a raycast hit and raises the
 * inherited attach event. Detach raises the detach event only when an attachment is recorded.
 */
using UnityEngine;
using Autohand;
using UnityEngine.Rendering;
using NaughtyAttributes;

public class RaycastMagnet : Magnet
{
    [SerializeField]
    private BoxCollider boxCollider;

    [SerializeField]
    private Transform rayStartPoint;

    [SerializeField]
    private float rayLength;
    [SerializeField]
    private LayerMask mask;
    [SerializeField]
    private bool returnOnDropFail = true;
    [SerializeField]
    private Vector3 rotationOffset;

    [SerializeField]
    private RaycastHit[] hits;

    private Color color = Color.red;

    private Rigidbody rb;
    private Vector3 lastPosition;
    private Quaternion lastRotation;

    private bool willAttach;

    public bool isAttached;

    [SerializeField]
    private bool useTag;
    [SerializeField, EnableIf("useTag")]
    [Tag]
    private string checkTag;

    [ShowNonSerializedField]
    Collider attachTo;

    /// <summary>
    /// The box collider is looked up in the children and overrides any inspector value;
    /// rayStartPoint falls back to this transform.
    /// </summary>
    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        boxCollider = GetComponentInChildren<BoxCollider>();
        if (rayStartPoint == null) rayStartPoint = transform;
    }

    void OnDrawGizmos()
    {
        if (boxCollider == null) return;

        ExtDebug.DrawBoxCastBox(boxCollider.transform.position, Vector3.Scale(boxCollider.size / 4, boxCollider.gameObject.transform.localScale), boxCollider.transform.rotation, rayStartPoint.transform.forward, rayLength, color);
        Debug.DrawRay(boxCollider.transform.position, rayStartPoint.transform.forward * rayLength * 2, Color.blue, 1);
    }

    public void Grabbed()
    {
        lastPosition = transform.position;
        lastRotation = transform.rotation;

        rb.isKinematic = false;
        Detach();
    }

    public void Dropped()
    {
        willAttach = false;

        // The half extents are a quarter of the collider size, scaled by its local scale. The cast
        // starts at rayStartPoint, while the gizmo starts at the collider centre.
        hits = Physics.BoxCastAll(rayStartPoint.position, Vector3.Scale(boxCollider.size / 4, boxCollider.gameObject.transform.localScale), rayStartPoint.transform.forward, boxCollider.transform.rotation, rayLength, mask);
        if (hits.Length > 0)
        {
            // Hits come in no guaranteed order. Any hit tagged Magnet cancels attaching at once;
            // otherwise the last accepted hit in the array becomes attachTo.
            foreach (var hit in hits)
            {
                if (hit.transform.gameObject == transform.gameObject)
                {
                    continue;
                }

                if (hit.transform.CompareTag("Magnet"))
                {
                    willAttach = false;
                    break;
                }

                if (useTag && !hit.transform.CompareTag(checkTag))
                {
                    continue;
                }

                willAttach = true;
                attachTo = hit.collider;
            }

            if (willAttach)
            {
                Attach(attachTo);
                return;
            }
        }

        willAttach = false;

        // With returnOnDropFail off, a failed drop leaves the object where it fell, still
        // non-kinematic.
        if (!returnOnDropFail)
            return;

        rb.isKinematic = true;
        transform.position = lastPosition;
        transform.rotation = lastRotation;
    }

    private void Attach(Collider collider)
    {
        rb.isKinematic = true;

        // A second raycast, at twice the cast length, finds the contact point on attachTo, and the
        // object moves there facing against the target's forward. If no ray hits the target, the
        // pose is left unchanged but the attach still counts.
        var rayCast = Physics.RaycastAll(boxCollider.transform.position, rayStartPoint.forward, rayLength * 2, mask);
        foreach (var ray in rayCast)
        {
            if (ray.transform == attachTo.transform)
            {
                transform.position = ray.point;
                transform.forward = -attachTo.transform.forward;

                Debug.Log("Attached To: " + ray.transform.name);

                break;
            }
        }

        isAttached = true;
        onAttach?.Invoke(collider);
    }

    /// <summary>
    /// Runs only while attached to a known collider, so repeated grabs raise onDetach once per
    /// attachment.
    /// </summary>
    private void Detach()
    {
        if (!isAttached)
            return;

        if (attachTo == null)
            return;

        isAttached = false;
        onDetach?.Invoke(attachTo);
        attachTo = null;
    }
}
