/*
 * Invokes OnTrigger when a collider whose tag equals compareTag enters this trigger.
 */
using UnityEngine;

public class OnTriggerEvent : MonoBehaviour
{
    public string compareTag;
    public UnityEngine.Events.UnityEvent OnTrigger = new UnityEngine.Events.UnityEvent();

    private void OnEnable()
    {
    }

    private void OnTriggerEnter(Collider other)
    {
        Debug.Log("Enabled" + enabled);
        // Unity still sends trigger messages to disabled components, so this check is what
        // switches the event off.
        if (!enabled)
        {
            return;
        }

        if (other.tag == compareTag)
        {
            OnTrigger?.Invoke();
        }
    }
}
