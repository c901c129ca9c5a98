/*
 * Base behaviour for a scratchpad element: it places its RectTransform from the element's data and
 * routes pointer clicks and drags to the owning ScratchpadSheet. Bind must run first, because it
 * stores the sheet and element id and then calls the subclass's Refresh. Data is looked up from
 * the sheet on every access, so it always reflects the sheet's current entry. A click selects the
 * element. A drag selects it and then hands movement to the sheet through BeginMove, ContinueMove
 * and EndPointerGesture. Both are gated by the sheet's modes (local authoring, eyedropper, draw
 * mode, lock-all) and by the element's locked flag.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace BrabeMex.Scratchpad
{
    /// <summary>
    /// Common interactive behavior for one scratchpad x/y/size element.
    /// </summary>
    public abstract class ScratchpadElementView : MonoBehaviour, IPointerClickHandler, IBeginDragHandler,
        IDragHandler, IEndDragHandler, IInitializePotentialDragHandler
    {
        [SerializeField]
        private RectTransform rect;

        protected ScratchpadSheet Sheet;

        public string ElementId
        {
            get;
            private set;
        }

        /// <summary>
        /// This is null until Bind supplies a sheet, and subclass Refresh methods return early in
        /// that case.
        /// </summary>
        public ScratchpadElementData Data =>
            Sheet != null
                ? Sheet.Get(ElementId)
                : null;

        /// <summary>
        /// When the serialized field is unset, this falls back to the component's own transform and
        /// caches it in the field.
        /// </summary>
        protected RectTransform Rect =>
            rect != null
                ? rect
                : rect = transform as RectTransform;

        /// <summary>
        /// A missing or locked element cannot be moved or resized. The property is virtual, so
        /// subclasses may add conditions.
        /// </summary>
        public virtual bool CanMoveAndResize
        {
            get
            {
                ScratchpadElementData data = Data;
                return data != null && !data.locked;
            }
        }

        public void Bind(ScratchpadSheet sheet, string elementId)
        {
            Sheet = sheet;
            ElementId = elementId;
            Refresh();
        }

        public abstract void Refresh();

        protected void ApplyRect(ScratchpadElementData data)
        {
            ApplyCenteredRect(Rect, data.position, data.size, data.rotation);
        }

        protected void ApplyCenteredRect(Vector2 position, Vector2 size, float rotation = 0f)
        {
            ApplyCenteredRect(Rect, position, size, rotation);
        }

        /// <summary>
        /// Anchors and pivot all sit at the parent's centre, so position is the offset of the
        /// element's centre from the parent's centre, and size is absolute. For example, position
        /// (100, 0) and size (200, 50) span x 0..200 and y -25..25 around the parent centre.
        /// </summary>
        public static void ApplyCenteredRect(RectTransform rect, Vector2 position, Vector2 size, float rotation = 0f)
        {
            if (rect == null)
            {
                return;
            }

            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
            rect.localRotation = Quaternion.Euler(0f, 0f, rotation);
        }

        public void OnInitializePotentialDrag(PointerEventData eventData)
        {
            ScratchpadPointerUtil.DisableDragThreshold(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (Sheet == null || !Sheet.LocalAuthoring || Sheet.LockAllActive)
            {
                return;
            }

            // The eyedropper gets the first claim on a click. If it takes the click, the element
            // is not selected.
            if (Sheet.TryEyedropper(eventData))
            {
                return;
            }

            if (Sheet.DrawMode)
            {
                return;
            }

            // The click raised when a drag is released does not select the element again.
            if (eventData.dragging)
            {
                return;
            }

            Sheet.Select(ElementId);
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (Sheet != null && Sheet.EyedropperActive)
            {
                return;
            }

            if (Sheet != null && (Sheet.DrawMode || Sheet.LockAllActive))
            {
                return;
            }

            // Selection happens at drag start before CanDrag is checked, so a locked element can
            // still be selected by dragging it.
            if (Sheet != null && Sheet.LocalAuthoring && !Sheet.DrawMode &&
                eventData.button == PointerEventData.InputButton.Left)
            {
                Sheet.Select(ElementId);
            }

            if (!CanDrag(eventData))
            {
                return;
            }

            // Only BeginMove receives the element id. Later ContinueMove calls rely on the sheet
            // to remember which element is moving.
            Sheet.BeginMove(ElementId, eventData);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!CanDrag(eventData))
            {
                return;
            }

            // CanDrag is checked on every drag event, so if a mode changes mid-drag, no further
            // ContinueMove calls are made.
            Sheet.ContinueMove(eventData);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            // This runs whether or not BeginMove ran for this drag.
            Sheet.EndPointerGesture();
        }

        private bool CanDrag(PointerEventData eventData)
        {
            return CanMoveAndResize &&
                   Sheet != null &&
                   Sheet.LocalAuthoring &&
                   !Sheet.EyedropperActive &&
                   !Sheet.DrawMode &&
                   !Sheet.LockAllActive &&
                   eventData.button == PointerEventData.InputButton.Left;
        }
    }
}
