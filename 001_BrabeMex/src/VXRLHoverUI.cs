/*
 * Turns pointer enter and exit events into timed coroutines that call virtual step and finish
 * hooks, and runs an endless stay loop between a completed enter and the next exit. Only one
 * transition coroutine is tracked; an enter or exit that arrives mid-transition stops it and
 * applies the finished state at once instead of animating.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class VXRLHoverUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
  [SerializeField] protected float transitionDuration = 0.1f;

  private Coroutine transitionCoroutine;
  private Coroutine stayCoroutine;

  
  public void OnPointerEnter(PointerEventData eventData)
  {
    // A running transition in either direction means the pointer moved before it ended, so it is
    // stopped and the hovered state applied immediately.
    if (transitionCoroutine == null)
    {
      transitionCoroutine = StartCoroutine(HoverEnterCoroutine());
      return;
    }
    
    StopCoroutine(transitionCoroutine);
    transitionCoroutine = null;
    FinishedHoverEnter();
    InternalStartStay();
  }

  public void OnPointerExit(PointerEventData eventData)
  {
    // The stay loop ends before the exit begins, so stay effects are reset before any exit step
    // runs.
    InternalEndStay();
    
    if (transitionCoroutine == null)
    {
      transitionCoroutine = StartCoroutine(HoverExitCoroutine());
    }
    else
    {
      StopCoroutine(transitionCoroutine);
      transitionCoroutine = null;
      FinishedHoverExit();
    }
  }

  private void InternalStartStay()
  {
    if (stayCoroutine != null)
    {
      StopCoroutine(stayCoroutine);
    }
    stayCoroutine = StartCoroutine(HoverStayCoroutine());
  }

  private void InternalEndStay()
  {
    if (stayCoroutine != null)
    {
      StopCoroutine(stayCoroutine);
    }
    stayCoroutine = null;
    HoverStayCanceled();
  }

  /// <summary>
  /// timeElapsed is read before it is advanced, so the first step gets 0 and the last stays below
  /// transitionDuration; a duration of 0 or less runs no steps.
  /// </summary>
  private IEnumerator HoverEnterCoroutine()
  {
    float timeElapsed = 0;
    while (timeElapsed < transitionDuration)
    {
      HoverEnterStep(timeElapsed);
      timeElapsed += Time.deltaTime;
      yield return null;
    }
    transitionCoroutine = null;
    FinishedHoverEnter();
    InternalStartStay();
  }

  private IEnumerator HoverExitCoroutine()
  {
    float timeElapsed = 0;
    while (timeElapsed < transitionDuration)
    {
      HoverExitStep(timeElapsed);
      timeElapsed += Time.deltaTime;
      yield return null;
    }
    transitionCoroutine = null;
    FinishedHoverExit();
  }

  private IEnumerator HoverStayCoroutine()
  {
    float timeElapsed = 0;
    // Loops until InternalEndStay or InternalStartStay stops it.
    while (true)
    {
      HoverStayStep(timeElapsed);
      timeElapsed += Time.deltaTime;
      yield return null;
    }
  }

  /// <summary>
  /// Enabling or disabling the component returns it to the idle, not-hovered state.
  /// </summary>
  private void OnEnable()
  {
    HoverStayCanceled();
    FinishedHoverExit();
  }

  private void OnDisable()
  {
    HoverStayCanceled();
    FinishedHoverExit();
  }

  protected virtual void HoverEnterStep(float timeElapsed) { }
  protected virtual void HoverExitStep(float timeElapsed) { }
  protected virtual void HoverStayStep(float timeElapsed) { }
  protected virtual void HoverStayCanceled() { }
  public virtual void FinishedHoverEnter() { }
  public virtual void FinishedHoverExit() { }
}
