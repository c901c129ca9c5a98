/*
 * Base for connection points: a connector gender plus the Autohand place point subclasses listen
 * to.
 */
using UnityEngine;
using Autohand;

public class Connectable : MonoBehaviour
{
    public ConnectionGender gender;

    [SerializeField]
    protected PlacePoint placePoint;
}
