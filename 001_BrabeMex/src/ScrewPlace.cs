/*
 * Seats a ScrewGrabbable in this place: it aligns the screw's forward with the place's forward,
 * hands its transform to screwLine and calls OnBeginScrew. This happens for an inspector-assigned
 * screw at Start, or for any screw whose rigidbody enters the trigger.
 */
using UnityEngine;

public class ScrewPlace : MonoBehaviour
{
    [SerializeField]
    private ScrewGrabbable screwInsidePlace;
    [SerializeField]
    public PositionOnLine screwLine;

    void Start()
    {
        if (screwInsidePlace != null) {
            PlaceScrew(screwInsidePlace);
        }
    }

    public void PlaceScrew(ScrewGrabbable screw) {
        this.screwInsidePlace = screw;
        screwInsidePlace.transform.forward = this.transform.forward;
        this.screwLine.objectToMove = screw.transform;
        this.screwInsidePlace.OnBeginScrew(this);
    }

    /// <summary>
    /// Looks up the ScrewGrabbable on the given rigidbody and passes it to the main overload.
    /// </summary>
    public void PlaceScrew(Rigidbody rb) {
        this.PlaceScrew(rb.GetComponent<ScrewGrabbable>());
    }

    public void RemoveFromPlace() {
        this.screwInsidePlace = null;
    }

    private void OnTriggerEnter(Collider col) {
        if (col.attachedRigidbody == null) {
            return;
        }

        // Only rigidbodies carrying a ScrewGrabbable pass this check, so the rigidbody overload's
        // lookup always finds one here.
        if (!col.attachedRigidbody.TryGetComponent(out ScrewGrabbable screw)) {
            return;
        }

        this.PlaceScrew(col.attachedRigidbody);
    }
}
