/*
 * Makes the object placed on the sibling place point copy this transform's position and rotation
 * every frame, as if it were parented. Placing an object turns following on and removing it turns
 * following off; following starts on.
 */
using UnityEngine;

[RequireComponent(typeof(DalmebexPlacePoint))]
public class FakeParentDalmebexPlacePoint : MonoBehaviour
{
    private DalmebexPlacePoint placePoint;
    private bool doFollow = true;
    private GameObject target;

    private void Awake()
    {
        placePoint = GetComponent<DalmebexPlacePoint>();
        placePoint.onPlace.AddListener(() => { doFollow = true; });
        placePoint.onRemove.AddListener(() => { doFollow = false; });
    }

    private void Update()
    {
        if (!doFollow) return;
        
        if ((target = placePoint.GetPlacedObject) == null) return;

        target.transform.position = this.transform.position;
        target.transform.rotation = this.transform.rotation;
    }
}
