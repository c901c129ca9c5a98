/*
 * Subscribes to the sibling place point's rigidbody events in OnEnable and drops them in
 * OnDisable, so only an enabled component reports.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Sorts what its DalmebexPlacePoint takes and lets go of into good (listed in acceptedObjects)
/// and bad, and raises the matching event with the object.
/// </summary>
[RequireComponent(typeof(DalmebexPlacePoint))]
public class DalmebexPlacePointSeek : MonoBehaviour
{
    public List<GameObject> acceptedObjects = new List<GameObject>();

    public UnityEvent<GameObject> onGoodPlace = new UnityEvent<GameObject>();
    public UnityEvent<GameObject> onBadPlace = new UnityEvent<GameObject>();
    public UnityEvent<GameObject> onRemoveGood = new UnityEvent<GameObject>();
    public UnityEvent<GameObject> onRemoveBad = new UnityEvent<GameObject>();

    private DalmebexPlacePoint placePoint;

    private void OnEnable()
    {
        // RequireComponent guarantees the place point exists on the same GameObject.
        placePoint = GetComponent<DalmebexPlacePoint>();
        placePoint.onPlaceRigidbody += Placed;
        placePoint.onRemoveRigidbody += Removed;
    }

    private void OnDisable()
    {
        placePoint.onPlaceRigidbody -= Placed;
        placePoint.onRemoveRigidbody -= Removed;
    }

    private void Placed(Rigidbody body)
    {
        // The test uses the rigidbody's own GameObject, so a listed child object never matches.
        // Under Unity object equality, the listed entries must be the scene instances rather than
        // prefab assets.
        if (acceptedObjects.Contains(body.gameObject)) onGoodPlace?.Invoke(body.gameObject);
        else onBadPlace?.Invoke(body.gameObject);
    }

    private void Removed(Rigidbody body)
    {
        if (acceptedObjects.Contains(body.gameObject)) onRemoveGood?.Invoke(body.gameObject);
        else onRemoveBad?.Invoke(body.gameObject);
    }
}
