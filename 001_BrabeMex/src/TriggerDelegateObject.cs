/*
 * Relays this object's trigger enter and exit callbacks to public delegates that other scripts
 * assign. Unassigned delegates are skipped.
 */
using UnityEngine;

public class TriggerDelegateObject : MonoBehaviour
{
    public OnTriggerEnterDelegate OnTriggerEnterEvent;
    public OnTriggerEnterDelegate OnTriggerExitEvent;

    public delegate void OnTriggerEnterDelegate(Collider other);
    
    private void OnTriggerEnter(Collider other)
    {
        OnTriggerEnterEvent?.Invoke(other);
    }

    private void OnTriggerExit(Collider other)
    {
        OnTriggerExitEvent?.Invoke(other);
    }
}
