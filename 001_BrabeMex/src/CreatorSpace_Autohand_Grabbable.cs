/*
 * Requires a Grabbable on the same object and keeps serialized references to it and to a
 * SelectionBubble; it declares no methods.
 */
using Autohand;
using UnityEngine;
using Photon.Pun;
using CreatorSpace;
  
[RequireComponent(typeof(Grabbable))]
public class CreatorSpace_Autohand_Grabbable : MonoBehaviourPun
{
    [SerializeField] Grabbable ThisGrabbable;

    [SerializeField] SelectionBubble AssociatedBubble;
}
