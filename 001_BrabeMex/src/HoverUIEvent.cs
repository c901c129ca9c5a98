using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Raises hover enter, hover exit and click. Exit is delayed, so moving between grouped siblings
/// does not fire an exit.
/// </summary>
public class HoverUIEvent : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
    // Delegate definitions
    public delegate void HoverDelegate(HoverUIEvent element);
    public delegate void ClickDelegate();

    // Public events
    public HoverDelegate OnHoverEnter;
    public HoverDelegate OnHoverExit;
    public ClickDelegate OnClick;

    // Sibling hover elements array (for parent coordination)
    [HideInInspector] public HoverUIEvent[] siblingHoverElements;

    // Private fields
    private bool isHovering = false;
    private bool isPointerInside = false;

    // Use pointer down (touch interface, hand presses)
    public void OnPointerDown(PointerEventData eventData)
    {
        OnClick?.Invoke();
    }

    // Mouse & controller triggers - Click is for "Touch interface"
    public void OnPointerEnter(PointerEventData eventData)
    {
        isPointerInside = true;
        // The isHovering guard stops repeated enter events while a hover is active, including
        // re-entry before a delayed exit runs.
        if (!isHovering)
        {
            isHovering = true;
            OnHoverEnter?.Invoke(this); // Call immediately on entry
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isPointerInside = false;
        StartCoroutine(DelayedExitCheck());
    }

    private IEnumerator DelayedExitCheck()
    {
        // Waits to the end of the frame, so an enter on this or a sibling in the same frame can
        // set isPointerInside first.
        yield return new WaitForEndOfFrame();

        if (isPointerInside)
            yield break;

        // Check whether the pointer is inside a sibling element (group behaviour)
        if (siblingHoverElements != null && siblingHoverElements.Length > 0)
        {
            foreach (HoverUIEvent sibling in siblingHoverElements)
            {
                if (sibling != null && sibling.isPointerInside)
                    yield break;
            }
        }

        // If pointer is out of the hoverable area, call event
        isHovering = false;
        OnHoverExit?.Invoke(this);
    }
}
