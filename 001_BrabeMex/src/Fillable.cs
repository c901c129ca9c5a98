/*
 * Raises a fill level in a coroutine by fillRate every timeTick seconds, pushing each level to a
 * PositionOnLine until it reaches 1 and fires onFilled. StartFill and EndFill ignore repeated
 * calls.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class Fillable : MonoBehaviour
{
    public UnityEvent onFilled;
    public UnityEvent onStartedFilling;
    public UnityEvent onStoppedFilling;
    [SerializeField] private PositionOnLine positionOnLine;
    [SerializeField] private float timeTick = .02f;
    [SerializeField] private float fillRate = .01f;
    [SerializeField] [Range(0,1)] private float fillAmount;
    [SerializeField] private bool allowOverflow = false;
    private bool fillRoutineRunning;
    private IEnumerator fillRoutine;

    IEnumerator FillRoutine()
    {
        fillRoutineRunning = true;
        while(true)
        {
            if (fillAmount == 1)
            {
                onFilled?.Invoke();
                yield break;
            }
            // Clamping makes the level land on exactly 1 even if repeated float additions fall
            // just short, so the equality check ends the loop. With the defaults, going from 0 to
            // 1 takes 100 ticks, about 2 seconds.
            fillAmount = Mathf.Clamp(fillAmount + fillRate, 0,1);
            positionOnLine.ChangeValue(fillAmount);
            yield return new WaitForSeconds(timeTick);
        }
    }

    public void StartFill()
    {
        // The running flag is cleared only by EndFill and not when the routine finishes, so after
        // a full fill StartFill does nothing until EndFill is called.
        if (fillRoutineRunning) return;
        
        onStartedFilling?.Invoke();
        fillRoutine = FillRoutine();
        StartCoroutine(fillRoutine);
    }

    public void EndFill()
    {
        if (!fillRoutineRunning) return;
        
        onStoppedFilling?.Invoke();
        fillRoutineRunning = false;
        StopCoroutine(fillRoutine);
    }
}
