/*
 * Returns grabbables to their remembered start pose when they leave this trigger. Any grabbable
 * whose rigidbody enters is added to the list once, and the list is never trimmed, so later exits
 * reset it through RememberTransform. Entries set in the inspector count too.
 */
using System.Collections.Generic;
using Autohand;
using UnityEngine;
using UnityEngine.Serialization;

public class GrabbableBarrier : MonoBehaviour
{
    [SerializeField] private List<Grabbable> grabbables;
    private void OnTriggerEnter(Collider other)
    {
        if (!other.attachedRigidbody.TryGetComponent(out Grabbable grabbable)) return;
        
        if (grabbables.Contains(grabbable)) return;
        
        grabbables.Add(grabbable);
    }
    
    private void OnTriggerExit(Collider other)
    {
        Debug.Log("Grabbable out of bounds!");
        if (!other.attachedRigidbody.TryGetComponent(out Grabbable grabbable)) return;
        
        if (!grabbables.Contains(grabbable)) return;
        
        if (!other.attachedRigidbody.TryGetComponent(out RememberTransform rememberTransform)) return;
        
        rememberTransform.ResetToInitial();

    }
}
