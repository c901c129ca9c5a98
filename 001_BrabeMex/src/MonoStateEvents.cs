/*
 * Holds enter, exit and update events; no code here raises them.
 */
using UnityEngine;
using UnityEngine.Events;

public class MonoStateEvents : MonoBehaviour
{
    public UnityEvent onEnter;
    public UnityEvent onExit;
    public UnityEvent onUpdate;
}
