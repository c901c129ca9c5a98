/*
 * Raises a UnityEvent on every enable, in edit mode as well because of ExecuteAlways.
 */
using UnityEngine;
using UnityEngine.Events;

[ExecuteAlways]
public class OnEnableEvent : MonoBehaviour
{
    public UnityEvent OnEnabled;
    private void OnEnable()
    {
        OnEnabled?.Invoke();
    }
}
