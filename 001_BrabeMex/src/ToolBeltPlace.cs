/*
 * Exposes the PlacePoint on this object, looked up once in Awake.
 */
using Autohand;
using UnityEngine;

public class ToolBeltPlace : MonoBehaviour
{
    private PlacePoint placePoint;

    public PlacePoint GetPlace => placePoint;

    private void Awake()
    {
        placePoint = GetComponent<PlacePoint>();
    }
}
