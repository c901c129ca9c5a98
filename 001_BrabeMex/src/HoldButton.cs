/*
 * Implements a press-and-hold button. A press starts a coroutine that adds up frame time, reports
 * progress to OnConfirmationContinue and to the DrawnLine's Progress, and fires onConfirm once the
 * hold has lasted TimeThreshold seconds. Releasing the pointer or moving it off the button stops
 * that coroutine and hides the line, so onConfirm is raised only when the coroutine runs to its
 * end. The DrawnLine is fetched in Awake and hidden on enable, so it shows only while a hold is
 * being timed.
 */
using SolreTix;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using WaitForSeconds = UnityEngine.WaitForSeconds;
using UnityEngine.Events;
/// <summary>
/// An extension of the Unity UI button that waits for a time threshold before confirming.
/// </summary>
[RequireComponent(typeof(DrawnLine))]
public class HoldButton : Selectable, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    [System.Serializable]
    public class ButtonEvent : UnityEvent { }
    /// <summary>
    /// Seconds the hold must last; with the default of 3, a press released after 2.9 seconds
    /// confirms nothing.
    /// </summary>
    public float TimeThreshold = 3;

    [SerializeField]
    private ButtonEvent onConfirm = new ButtonEvent();
    [SerializeField]
    private ButtonEvent pointerDown = new ButtonEvent();
    [SerializeField]
    private ButtonEvent pointerUp = new ButtonEvent();
    [SerializeField]
    private ButtonEvent pointerExit = new ButtonEvent();

    DrawnLine line;
    Coroutine selectionRoutine;
    public FloatEvent OnConfirmationContinue;

    protected override void Awake()
    {
        base.Awake();
        line = GetComponent<DrawnLine>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        line.enabled = false;
    }

    public ButtonEvent OnConfirm
    {
        get { return onConfirm; }
    }
    public ButtonEvent PointerDown
    {
        get { return pointerDown; }
    }
    public ButtonEvent PointerUp
    {
        get { return pointerUp; }
    }
    public ButtonEvent PointerExit
    {
        get { return pointerExit; }
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        // A non-interactable button starts no timer and raises no PointerDown event, but pointer
        // up and pointer exit still run their cancel paths.
        if (!interactable)
            return;

        base.OnPointerDown(eventData);

        BeginConfirmation();

        PointerDown?.Invoke();
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);

        CancelConfirmation();

        PointerExit?.Invoke();
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);

        CancelConfirmation();

        PointerUp?.Invoke();
    }

    public void BeginConfirmation()
    {
        // Any running timer is stopped first, so a second press restarts the count from zero
        // rather than letting two timers run at once.
        if(selectionRoutine != null)
        {
            StopCoroutine(selectionRoutine);
        }

        selectionRoutine = StartCoroutine(Confirmation(TimeThreshold, line));
    }

    public void CancelConfirmation()
    {
        if (selectionRoutine != null)
        {
            StopCoroutine(selectionRoutine);
        }

        line.enabled = false;
    }

    IEnumerator Confirmation(float timeLimit, DrawnLine line)
    {
        var t = 0f;

        line.enabled = true;

        // The check comes before time is added, so the last pass can push t past timeLimit, and
        // listeners receive that final value before OnConfirm fires.
        while (t < timeLimit)
        {
            t += Time.deltaTime;

            var progression = t.NormalizeBetween(0, timeLimit);

            OnConfirmationContinue?.Invoke(progression);

            line.Progress = progression;

            yield return null;
        }

        // Reached only when the loop finishes without CancelConfirmation or a new
        // BeginConfirmation stopping the coroutine first.
        OnConfirm?.Invoke();

        line.enabled = false;
    }
}
