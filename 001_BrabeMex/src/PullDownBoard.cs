/*
 * Fires an event when a grabbed board is released more than pullDistance from its grab height, and
 * otherwise snaps its y back to that height.
 */
using UnityEngine;
using UnityEngine.Events;

public class PullDownBoard : MonoBehaviour
{
    public UnityEvent onPulledPastThreshHold;
    
    float initY;

    [SerializeField]
    float pullDistance;

    /// <summary>
    /// Either direction counts. Grabbed at y 1.0 with pullDistance 0.3, a release at 0.6 gives 0.4
    /// and fires.
    /// </summary>
    bool pulledPastThreshold => Mathf.Abs(transform.position.y - initY) > pullDistance;

    public void OnGrab()
    {
        initY = transform.position.y;
    }

    public void OnRelease()
    {
        if (pulledPastThreshold)
        {
            OnPulledPastThreshold();
        }
        else
        {
            transform.position = new Vector3(transform.position.x, initY, transform.position.z);
        }
    }

    public void OnPulledPastThreshold()
    {
        onPulledPastThreshHold?.Invoke();
    }
}
