/*
 * Pointer handler for the selection overlay's rotate handle. It forwards drag begin, move and end
 * to the overlay's rotation calls with the drag threshold switched off, and tints itself from
 * hover and press state using Unity's default ColorBlock colors.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrabeMex.Scratchpad
{
    /// <summary>Drag this handle to rotate the selected shape.
    /// Click is a no-op so the owning box stays selected.</summary>
    public class ScratchpadRotateHandle : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler,
        IPointerClickHandler, IInitializePotentialDragHandler, IPointerEnterHandler, IPointerExitHandler,
        IPointerDownHandler, IPointerUpHandler
    {
        /// <summary>
        /// Target of every rotate call, used without a null check.
        /// </summary>
        [SerializeField] private ScratchpadSelectionOverlay overlay;
        [SerializeField] private Image image;
        private bool _hover;
        private bool _pressed;

        public void OnInitializePotentialDrag(PointerEventData eventData)
        {
            ScratchpadPointerUtil.DisableDragThreshold(eventData);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            overlay.BeginRotate(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            overlay.ContinueRotate(eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // Press is cleared before the overlay ends the rotation.
            _pressed = false;
            ApplyTint();
            overlay.EndRotate();
        }

        /// <summary>
        /// Because this object has a click handler, Unity does not pass the click on to a parent's
        /// click handler.
        /// </summary>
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
        /// No exit or up event arrives while disabled, so hover and press are reset here.
        /// </summary>
        private void OnDisable()
        {
            _hover = false;
            _pressed = false;
            ApplyTint(instant: true);
        }

        private void ApplyTint(bool instant = false)
        {
            // Tint priority is pressed, then hover, then normal; instant skips the fade.
            if (image == null) return;
            var block = ColorBlock.defaultColorBlock;
            var tint = _pressed ? block.pressedColor : _hover ? block.highlightedColor : block.normalColor;
            image.CrossFadeColor(tint * block.colorMultiplier, instant ? 0f : block.fadeDuration, true, true);
        }
    }
}
