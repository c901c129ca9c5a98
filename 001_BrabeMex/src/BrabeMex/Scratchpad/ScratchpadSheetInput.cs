using UnityEngine;
using UnityEngine.EventSystems;

namespace BrabeMex.Scratchpad
{
    /// <summary>
    /// Hit target over the sheet that receives all sheet pointer input:
    /// clicks, draw strokes and eyedropper preview / pick.
    /// </summary>
    public class ScratchpadSheetInput : MonoBehaviour,
        IPointerClickHandler, IPointerDownHandler, IPointerUpHandler,
        IPointerEnterHandler, IPointerMoveHandler, IPointerExitHandler,
        IBeginDragHandler, IDragHandler, IEndDragHandler, IInitializePotentialDragHandler
    {
        [SerializeField] ScratchpadSheet sheet;
        [SerializeField] UnityEngine.UI.Image image;

        private bool _eyedropperPress;

        /// <summary>Raises the hit target above its siblings, or moves it back just under the elements layer; it stays a raycast target either way.</summary>
        public void SetCaptureOnTop(bool onTop)
        {
            if (onTop)
            {
                Transform parent = transform.parent;
                if (parent != null && transform.GetSiblingIndex() != parent.childCount - 1)
                {
                    // SetAsLastSibling is skipped when already last so the hierarchy is not
                    // changed needlessly.
                    transform.SetAsLastSibling();
                }
            }
            else if (sheet.ElementsRoot != null)
            {
                // Back to just under the drawn/image layer so the overlay keeps priority.
                int elementsIndex = sheet.ElementsRoot.GetSiblingIndex();
                // If this object sits before the elements root, removing it shifts the root down
                // by one. So elementsIndex - 1 lands directly beneath it, and elementsIndex does
                // the same from above.
                int wanted = transform.GetSiblingIndex() < elementsIndex ? elementsIndex - 1 : elementsIndex;
                transform.SetSiblingIndex(wanted);
            }
            // The image stays a raycast target in both modes; only the sibling order changes.
            image.raycastTarget = true;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            sheet?.PreviewEyedropper(eventData);
        }

        public void OnPointerMove(PointerEventData eventData)
        {
            sheet?.PreviewEyedropper(eventData);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            sheet?.ClearEyedropperPreview();
        }

        /// <summary>Remembers whether the press began with the eyedropper active; the sample is taken on release.</summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            // The eyedropper state is captured at press time, so a press that started in another
            // mode never picks a color on release.
            _eyedropperPress = sheet != null && sheet.EyedropperActive;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!_eyedropperPress || sheet == null || !sheet.EyedropperActive)
            {
                return;
            }
            // The pick can run on both pointer-up and click; the click path clears the flag once
            // it has handled it.
            sheet.TryEyedropper(eventData);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (_eyedropperPress)
            {
                if (sheet != null && sheet.EyedropperActive)
                {
                    sheet.TryEyedropper(eventData);
                }
                // The flag is cleared only here, so a press without a click leaves it set until
                // the next pointer-down.
                _eyedropperPress = false;
                return;
            }

            // Clicks do nothing for non-authoring users or while lock-all is active.
            if (sheet == null || !sheet.LocalAuthoring || sheet.LockAllActive)
            {
                return;
            }
            // In draw mode strokes come from the drag callbacks, not from clicks.
            if (sheet.DrawMode && !sheet.EyedropperActive)
            {
                return;
            }
            if (!ScratchpadPointerUtil.TryGetLocalPoint(sheet.SheetRect, eventData, out Vector2 local, sheet.EventCamera))
            {
                return;
            }
            sheet.HandleSheetClick(local);
        }

        /// <summary>
        /// Zeroes the drag threshold when a drag is armed so every move after
        /// the press is delivered as a drag.
        /// </summary>
        public void OnInitializePotentialDrag(PointerEventData eventData)
        {
            // With a zero threshold the first move after the press starts a drag, so strokes begin
            // exactly at the press point.
            ScratchpadPointerUtil.DisableDragThreshold(eventData);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Strokes start only in draw mode with the eyedropper off; OnDrag and OnEndDrag repeat
            // these checks so a half stroke is never fed.
            if (sheet == null || !sheet.LocalAuthoring || sheet.EyedropperActive || !sheet.DrawMode)
            {
                return;
            }
            sheet.BeginDrawStroke(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (sheet == null || !sheet.LocalAuthoring)
            {
                return;
            }
            // While the eyedropper is active, dragging only refreshes its preview.
            if (sheet.EyedropperActive)
            {
                sheet.PreviewEyedropper(eventData);
                return;
            }
            if (!sheet.DrawMode)
            {
                return;
            }
            sheet.ContinueDrawStroke(eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (sheet == null || !sheet.LocalAuthoring || sheet.EyedropperActive || !sheet.DrawMode)
            {
                return;
            }
            sheet.EndDrawStroke(eventData);
        }
    }
}
