/*
 * Invokes a UnityEvent when a collider leaves this trigger, filtered by layer and optionally by
 * name.
 */
using UnityEngine;
using UnityEngine.Events;

public class OnTriggerExitDoEvent : MonoBehaviour
{
    public LayerMask layerMask;

    public UnityEvent eventToInvoke;

    public string optional_objectNameToExitContains;

    private void OnTriggerExit(Collider other)
    {
        // OR-ing in the layer bit leaves the mask equal only if that bit is already set; layer 3
        // tests bit value 8.
        if (layerMask == (layerMask | (1 << other.gameObject.layer)))
        {
            if (string.IsNullOrEmpty(optional_objectNameToExitContains)
                || other.gameObject.name.Contains(optional_objectNameToExitContains))
            {
                eventToInvoke?.Invoke();
            }
        }
    }
}
