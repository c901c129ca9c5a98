/*
 * Switches off the single assigned box collider when DisableColliders is called; nothing here
 * turns it back on.
 */
using UnityEngine;
using MyBox;
using VXR;
using VXR.Event;
using VXR.Utilities;

public class DisableBoxCollider : MonoBehaviour
{
     [SerializeField]  BoxCollider boxCollider;
     
     public void DisableColliders()
     {
         boxCollider.enabled = false;
         
     }
}
