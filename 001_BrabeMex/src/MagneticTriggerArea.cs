/*
 * Passes an entering collider to the base trigger area only while its RaycastMagnet is attached;
 * exits are ignored.
 */
using UnityEngine;

public class MagneticTriggerArea : TriggerArea
{
    protected override void OnTriggerEnter(Collider other)
    {
        if (!other.TryGetComponent(out RaycastMagnet rm)) return;
        if (!rm.isAttached) return;
        
        
        base.OnTriggerEnter(other);
    }

    protected override void OnTriggerExit(Collider other)
    {
    }
}
