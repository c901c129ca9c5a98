/*
 * Raises OnEnabled on every enable, either at once or after delaySeconds using
 * MonoBehaviour.Invoke.
 */
using UnityEngine;
using UnityEngine.Events;

public class OnEnableEventWithTimer : MonoBehaviour
{
    public float delaySeconds;
    public UnityEvent OnEnabled;

    private void OnEnable()
    {
        // A delay of zero or less fires immediately, within the same OnEnable call.
        if (delaySeconds > 0f)
            Invoke(nameof(OnEventGo), delaySeconds);
        else
            OnEventGo();
    }

    private void OnEventGo()
	{
        OnEnabled.Invoke();
    }
}
