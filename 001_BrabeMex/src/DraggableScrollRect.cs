/*
 * Lets a pointer drag move a ScrollRect's content directly, shifting it by the negated pointer
 * movement measured in the content's local space. Each begin, drag and end event is then passed on
 * to the ScrollRect itself, so its own drag handling still runs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DraggableScrollRect : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
{
    private ScrollRect scrollRect;
    private Vector2 lastMousePosition;

    void Awake()
    {
        scrollRect = GetComponent<ScrollRect>();
        if (scrollRect == null)
        {
            Debug.LogError("DraggableScrollRect requires a ScrollRect component.");
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {

        Debug.LogError("Begin Drag");
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            scrollRect.content,
            eventData.position,
            eventData.pressEventCamera	,
            out lastMousePosition
        );
        scrollRect.OnBeginDrag(eventData);

    }

    public void OnDrag(PointerEventData eventData)
    {
        Vector2 curMousePosition;
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
            scrollRect.content,
            eventData.position,
            eventData.pressEventCamera,
            out curMousePosition
        ))
        {
            // Example: a local point moving from (10, 0) to (30, 0) gives a delta of (20, 0),
            // which is negated to (-20, 0), so the content shifts 20 units left.
            Vector2 delta = curMousePosition - lastMousePosition;
            delta = new Vector2(-delta.x, -delta.y);

            scrollRect.content.anchoredPosition += delta;
            lastMousePosition = curMousePosition;
            scrollRect.OnDrag(eventData);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        scrollRect.OnEndDrag(eventData);
    }
}
