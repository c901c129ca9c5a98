/*
 * Exposes what pickup code reads from an object: select and deselect events, a shared machine, and
 * its transform, scale, bounds, center and rigidbody.
 */
using Autohand;
using UnityEngine;

public interface IPickupable
{
    MachineEvent SelectEvent();
    MachineEvent DeselectEvent();   
    SimpleMachine SharedMachine { get; }
    Transform Transform { get; }
    Vector3 OriginalScale { get; }
    Bounds Bounds { get; }
    Vector3 Center { get; }
    bool IsKinematic { get; }
    Rigidbody Rigidbody { get; }
    
}
