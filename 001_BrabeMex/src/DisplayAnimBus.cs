/*
 * Turns four parameterless method calls into calls to matching public display-animation delegates,
 * so listeners subscribe to those fields. A delegate with no assigned listener is skipped.
 */
using UnityEngine;

public class DisplayAnimBus : MonoBehaviour
{
    public delegate void DisplayDelegate();

    public DisplayDelegate OnRetractAnimStart;
    public DisplayDelegate OnRetractAnimFinish;
    public DisplayDelegate OnExtendAnimStart;
    public DisplayDelegate OnExtendAnimFinish;

    public void OnRetractStart()
    {
        OnRetractAnimStart?.Invoke();
    }
    public void OnRetractEnd()
    {
        OnRetractAnimFinish?.Invoke();
    }
    public void OnExtendDownStart()
    {
        OnExtendAnimStart?.Invoke();
    }
    public void OnExtendDownEnd()
    {
        OnExtendAnimFinish?.Invoke();
    }
}
