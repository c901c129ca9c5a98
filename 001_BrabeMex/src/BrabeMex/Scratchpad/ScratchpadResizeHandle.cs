/*
 * Pointer handler for one resize handle of the selection overlay. Drag begin, move and end are
 * forwarded to the overlay along with this handle's type and index, and the drag threshold is
 * switched off so XR rays start drags at once. Hover and press flags drive a tint taken from
 * Unity's default ColorBlock.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrabeMex.Scratchpad
{
    /// <summary>Drag handle for box resize. Attach to corner / edge handle objects.</summary>
    public class ScratchpadResizeHandle : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler,
        IPointerClickHandler, IInitializePotentialDragHandler, IPointerEnterHandler, IPointerExitHandler,
        IPointerDownHandler, IPointerUpHandler
    {
        public enum HandleType { CORNER, EDGE }

        /// <summary>
        /// Receives every resize call and is used without a null check, so it must be assigned.
        /// </summary>
        [SerializeField] private ScratchpadSelectionOverlay overlay;
        [SerializeField] private HandleType handleType;
        [SerializeField] private int index; // corner: 0..3 = BL,BR,TR,TL ; edge: 0..3 = Left,Right,Bottom,Top
        [SerializeField] private Image image;
        private bool _hover;
        private bool _pressed;

        public HandleType Type => handleType;
        public int Index => index;

        public void SetRaycastTarget(bool on)
        {
            if (image != null) image.raycastTarget = on;
            // Turning raycasts off clears hover and press so the handle does not stay tinted, and
            // the tint changes without a fade.
            if (!on)
            {
                _hover = false;
                _pressed = false;
                ApplyTint(instant: true);
            }
        }

        public void OnInitializePotentialDrag(PointerEventData eventData)
        {
            ScratchpadPointerUtil.DisableDragThreshold(eventData);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            overlay.BeginResize(handleType, index, eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            overlay.ContinueResize(eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // Press is cleared here as well as in OnPointerUp, before the overlay finishes the
            // resize.
            _pressed = false;
            ApplyTint();
            overlay.EndResize();
        }

        /// <summary>Selection is owned by the box; handle clicks must not toggle it off underneath the drag.</summary>
        public void OnPointerClick(PointerEventData eventData) { }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _hover = true;
            ApplyTint();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _hover = false;
            ApplyTint();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _pressed = true;
            ApplyTint();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            _pressed = false;
            ApplyTint();
        }

        /// <summary>
        /// A disabled handle gets no exit or up events, so its state is reset here.
        /// </summary>
        private void OnDisable()
        {
            _hover = false;
            _pressed = false;
            ApplyTint(instant: true);
        }

        private void ApplyTint(bool instant = false)
        {
            if (image == null) return;
            var block = ColorBlock.defaultColorBlock;
            // Pressed takes priority over hover, and hover over normal.
            var tint = _pressed ? block.pressedColor : _hover ? block.highlightedColor : block.normalColor;
            // Fades over the default block's duration, ignoring time scale and including alpha;
            // instant uses zero duration.
            image.CrossFadeColor(tint * block.colorMultiplier, instant ? 0f : block.fadeDuration, true, true);
        }
    }
}
