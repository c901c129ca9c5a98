/*
 * Forwards the EventSystem's pointer enter, exit, down and up callbacks to four UnityEvents set in
 * the Inspector.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class PointerEvents : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    public UnityEvent onPointerUp;
    public UnityEvent onPointerDown;
    public UnityEvent onPointerEnter;
    public UnityEvent onPointerExit;

    /// <summary>
    /// The pointer data is discarded, so listeners only learn that the event happened.
    /// </summary>
    public void OnPointerUp(PointerEventData pointerEventData)
    {
        onPointerUp.Invoke();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        onPointerDown.Invoke();
    }

    public void OnPointerEnter(PointerEventData pointerEventData)
    {
        onPointerEnter.Invoke();
    }

    public void OnPointerExit(PointerEventData pointerEventData)
    {
        onPointerExit.Invoke();
    }

}
