/*
 * Abstract component holding attach and detach events that carry a Collider.
 */
using UnityEngine;
using UnityEngine.Events;

public abstract class Magnet : MonoBehaviour
{
    public UnityEvent<Collider> onAttach;
    public UnityEvent<Collider> onDetach;

    
}
