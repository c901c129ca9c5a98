/*
 * Runs every configured event once, on the first call to OnGrab; later calls do nothing because
 * the activated flag stays set.
 */
using UnityEngine;
using UnityEngine.Events;

public class ActivateOnceGrabbable : MonoBehaviour
{
    [SerializeField] private UnityEvent[] events;
    private bool activated;

    public void OnGrab()
    {
        if(!activated)
        {
            foreach (UnityEvent evt in events)
            {
                evt.Invoke();
            }
            activated = true;
        }

    }
}
