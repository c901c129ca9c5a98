/*
 * Recentres a place point along Z to suit the plank placed on it, and sizes a trigger around that
 * plank. The component hooks the DalmebexPlacePoint events on enable and unhooks them on disable.
 */
using UnityEngine;

public class SawPlankPlace : MonoBehaviour
{
    Vector3 originalPosition;

    [SerializeField]
    Transform offset;

    DalmebexPlacePoint jpp;

    [SerializeField]
    BoxCollider triggerForMovingPlank;

    MeshRenderer renderer;

    void OnEnable()
    {
        jpp = GetComponent<DalmebexPlacePoint>();
        originalPosition = jpp.transform.position;

        jpp.onPlaceRigidbody += PlankPlaced;
        jpp.onRemoveRigidbody += PlankRemoved;
    }

    void OnDisable()
    {
        jpp.onPlaceRigidbody -= PlankPlaced;
        jpp.onRemoveRigidbody -= PlankRemoved;
    }

    void PlankPlaced(Rigidbody rb)
    {
        renderer = jpp.GetPlacedObject.GetComponentInChildren<MeshRenderer>();

        // Shifts the point back by the plank's Z offset from the original position. Original z 2.0
        // and bounds centre z 2.3 give 1.7.
        jpp.transform.position = originalPosition - new Vector3(0, 0, (renderer.bounds.center - originalPosition).z);

        triggerForMovingPlank.enabled = true;
        triggerForMovingPlank.size = renderer.bounds.size;
        // The trigger takes the plank's world bounds size and sits half a plank width toward -X
        // and 0.05 above the original position.
        triggerForMovingPlank.gameObject.transform.position = originalPosition + new Vector3(-renderer.bounds.extents.x, 0.05f, 0);
    }

    void PlankRemoved(Rigidbody rb)
    {
        // The place point shares this transform, so this undoes the shift made in PlankPlaced.
        transform.position = originalPosition;
        triggerForMovingPlank.enabled = false;
    }

    void OnDrawGizmos()
    {
        if (renderer == null)
            return;

        Gizmos.DrawCube(renderer.bounds.center, renderer.bounds.size);

        Gizmos.color = Color.red;
        Gizmos.DrawSphere(renderer.bounds.center, 0.1f);
    }
}
