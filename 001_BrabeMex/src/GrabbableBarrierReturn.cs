/*
 * Declares a component whose ReturnGrabbable method takes a collider and does nothing.
 */
using Autohand;
using UnityEngine;

public class GrabbableBarrierReturn : MonoBehaviour
{
    public void ReturnGrabbable(Collider collider)
    {
        
    }
}
