using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace BrabeMex.Scratchpad
{
    /// <summary>
    /// Press/release hooks for a <see cref="UnityEngine.UI.Slider"/>: raises
    /// <see cref="pressed"/> on pointer-down and <see cref="released"/> on
    /// pointer-up and on end-drag, so a value change can be committed on release
    /// wherever the pointer ends.
    /// </summary>
    public class ScratchpadSliderCommit : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IEndDragHandler
    {
        /// <summary>The press began — open the defer-sync gate.</summary>
        public UnityEvent pressed;

        /// <summary>The press was released (pointer-up or end-drag) — fire the commit.</summary>
        public UnityEvent released;

        /// <summary>Pointer-down on the handle — signals the press.</summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            // pressed and released are not paired: a drag ending raises released from both
            // pointer-up and end-drag, so listeners may see two releases per press.
            pressed?.Invoke();
        }

        /// <summary>Pointer-up on the handle (even if the pointer has left it) — fires the commit.</summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            released?.Invoke();
        }

        /// <summary>End-drag — fires the commit as well.</summary>
        public void OnEndDrag(PointerEventData eventData)
        {
            released?.Invoke();
        }
    }
}
