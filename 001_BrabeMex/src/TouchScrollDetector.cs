/*
 * Each frame, this checks whether the first active touch is beginning, moving or held, and
 * raycasts it through the current EventSystem. A hit on anything inside a ScrollRect invokes
 * ScrollTouched; otherwise ScrollUnTouched is invoked. Both events repeat on every frame the touch
 * lasts, and neither fires once the touch ends.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.EnhancedTouch;
using System.Collections.Generic;

public class TouchScrollDetector : MonoBehaviour
{
    public UnityEngine.Events.UnityEvent ScrollTouched;
    public UnityEngine.Events.UnityEvent ScrollUnTouched;
    void Update()
    {
        // This list stays empty until EnhancedTouchSupport is enabled, and this class does not
        // enable it.
        var activeTouches = UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches;
        if (activeTouches.Count > 0)
        {
            // Only the first finger counts; any other touches are ignored.
            var touch = activeTouches[0];

            if (touch.phase == UnityEngine.InputSystem.TouchPhase.Began ||
                touch.phase == UnityEngine.InputSystem.TouchPhase.Moved ||
                touch.phase == UnityEngine.InputSystem.TouchPhase.Stationary)
            {
                if (IsTouchOverScrollRect(touch.screenPosition))
                {
                    // Do something when the touch is over a ScrollRect
                    Debug.Log("Touch is interacting with a ScrollRect");
                    ScrollTouched.Invoke();
                }
                else
                {
                    ScrollUnTouched.Invoke();
                }
            }
        }
    }

    private bool IsTouchOverScrollRect(Vector2 touchPosition)
    {
        PointerEventData pointerData = new PointerEventData(EventSystem.current)
        {
            position = touchPosition
        };

        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointerData, results);

        foreach (RaycastResult result in results)
        {
            // GetComponentInParent checks the hit object and its ancestors, so hits on content
            // children and scrollbars also count.
            if (result.gameObject.GetComponentInParent<ScrollRect>() != null)
            {
                return true;
            }
        }

        return false;
    }
}
