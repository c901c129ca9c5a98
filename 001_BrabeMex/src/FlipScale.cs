/*
 * Mirrors whatever object sits on this place point along its local x axis; calling it twice
 * restores the original scale.
 */
using Autohand;
using UnityEngine;
using UnityEngine.Serialization;

public class FlipScale : MonoBehaviour
{
    private PlacePoint placePoint;

    // Start is called before the first frame update
    void Start()
    {
        placePoint = GetComponent<PlacePoint>();
    }

    public void FlipScaleX()
    {
        // Needs an object already placed.
        Grabbable g = placePoint.GetPlacedObject();
        g.gameObject.transform.localScale =  new Vector3(-1f * g.gameObject.transform.localScale.x, 1f*g.gameObject.transform.localScale.y, 1f*g.gameObject.transform.localScale.z);
    }
}
