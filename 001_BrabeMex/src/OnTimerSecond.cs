/*
 * Raises onSecondPassed whenever the whole-second part of the sibling Timer's TimeRemaining
 * changes between onTimerUpdate calls. Start subscribes and records the starting second.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Timer))]
public class OnTimerSecond : MonoBehaviour
{
    private Timer timer;
    public UnityEvent onSecondPassed;
    private int lastSecond;

    private void Awake()
    {
        timer = GetComponent<Timer>();
    }

    private void Start()
    {
        timer.onTimerUpdate.AddListener(Check);
        lastSecond = Mathf.FloorToInt(timer.TimeRemaining);
    }

    private void Check(float val)
    {
        // This reads TimeRemaining rather than val. Example: 3.02 then 2.98 floor to 3 then 2, so
        // the event fires once, even if several seconds were skipped.
        int roundedVal = Mathf.FloorToInt(timer.TimeRemaining);
        if (roundedVal != lastSecond)
        {
            onSecondPassed?.Invoke();
        }
        lastSecond = roundedVal;
    }
}
