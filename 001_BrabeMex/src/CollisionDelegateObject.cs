/*
 * Relays this object's collision enter and exit callbacks to public delegates that other scripts
 * assign. Unassigned delegates are skipped, and every enter is also logged as an error.
 */
using UnityEngine;

public class CollisionDelegateObject : MonoBehaviour
{
    public OnCollisionEnterDelegate OnCollisionEnterEvent;
    public OnCollisionEnterDelegate OnCollisionExitEvent;

    public delegate void OnCollisionEnterDelegate(Collision other);
    
    private void OnCollisionEnter(Collision other)
    {
        Debug.LogError("hit " + other.gameObject);
        OnCollisionEnterEvent?.Invoke(other);
    }

    private void OnCollisionExit(Collision other)
    {
        OnCollisionExitEvent?.Invoke(other);
    }
}
