/*
 * Implements an on-screen thumbstick. Pointer down and drag turn the pointer position inside the
 * background rect into an input vector clamped to length 1 and move the handle to match; pointer
 * up resets both. Horizontal and Vertical return the vector's components, and LateUpdate sets
 * Touched whenever the vector is non-zero.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.EnhancedTouch;
using Touch = UnityEngine.InputSystem.EnhancedTouch.Touch;

public class ThumbstickController : MonoBehaviour, IDragHandler, IPointerDownHandler, IPointerUpHandler
{
    public RectTransform stickBackground; // Background image
    public RectTransform stickHandle;     // Stick handle image

    public bool Touched;
    public int TouchedFinger;
    private Vector2 inputVector;

    /// <summary>
    /// When left unassigned, the background falls back to this object's rect, and the handle to the
    /// first child's rect.
    /// </summary>
    private void Start()
    {
        if (stickBackground == null)
            stickBackground = GetComponent<RectTransform>();

        if (stickHandle == null && transform.childCount > 0)
            stickHandle = transform.GetChild(0).GetComponent<RectTransform>();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        OnDrag(eventData);

        // Records 1 or 2 from the number of active enhanced touches at press time; any other count
        // leaves the previous value.
        if (Touch.activeTouches.Count == 1)
        {
            TouchedFinger = 1;
        }
        else if(Touch.activeTouches.Count == 2)
        {
            TouchedFinger = 2;
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        Vector2 position;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            stickBackground,
            eventData.position,
            eventData.pressEventCamera,
            out position);

        //Calculate the input vector (normalized)
        inputVector = position / stickBackground.sizeDelta.x * 2;
        // Longer vectors are normalized, so (0.9, 0.9) becomes about (0.707, 0.707) and the handle
        // stays on the rim.
        inputVector = (inputVector.magnitude > 1.0f) ? inputVector.normalized : inputVector;

        //Move the stick handle relative to the background
        stickHandle.anchoredPosition = new Vector2(
            inputVector.x * (stickBackground.sizeDelta.x / 2),
            inputVector.y * (stickBackground.sizeDelta.y / 2)
        );
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        //Reset input and stick position
        inputVector = Vector2.zero;
        stickHandle.anchoredPosition = Vector2.zero;

        // Clearing TouchedFinger here marks the stick as released.
        TouchedFinger = 0;
    }

    public float Horizontal()
    {
        return inputVector.x;
    }

    public float Vertical()
    {
        return inputVector.y;
    }

    private void LateUpdate()
    {
        // Update the Touched boolean
        Touched = (inputVector != Vector2.zero);
    }
}
