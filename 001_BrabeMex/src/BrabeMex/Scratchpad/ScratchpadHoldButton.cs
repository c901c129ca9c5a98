using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrabeMex.Scratchpad
{
    /// <summary>
    /// Destructive actions require a tap-and-hold: the fill graphic sweeps to 100%
    /// after <see cref="HoldSeconds"/> of a continuous press, then the bound action
    /// fires. Releasing, moving off, or the button becoming non-interactable before
    /// then cancels it.
    /// </summary>
    public class ScratchpadHoldButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        /// <summary>Continuous hold needed before <see cref="Bind"/>'s completion action fires.</summary>
        public const float HoldSeconds = 1f;

        [SerializeField] private Image fill;

        private Button _button;
        private bool _holding;
        private float _held;
        private System.Action _completed;

        /// <summary>Wires the visual fill and the action to fire once the 1s hold completes.</summary>
        public void Bind(Image fillImage, System.Action completed)
        {
            fill = fillImage;
            _completed = completed;
            // The Button lookup happens only in Bind; before Bind the interactable checks are
            // skipped because _button is null.
            _button = GetComponent<Button>();
            SetFill(0f);
        }

        private void Update()
        {
            if (!_holding)
            {
                return;
            }
            // A button that becomes non-interactable mid-hold cancels without firing.
            if (_button != null && !_button.interactable)
            {
                Cancel();
                return;
            }

            // Unscaled time keeps the hold at one real second even when Time.timeScale is 0 or
            // changed.
            _held += Time.unscaledDeltaTime;
            SetFill(Mathf.Clamp01(_held / HoldSeconds));
            if (_held < HoldSeconds)
            {
                return;
            }

            // State is reset before invoking, so the action fires once per hold and may rebind or
            // disable the button safely.
            Cancel();
            _completed?.Invoke();
        }

        /// <summary>Begins the hold, as long as the button is currently interactable.</summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (_button != null && !_button.interactable)
            {
                return;
            }
            _holding = true;
            _held = 0f;
            SetFill(0f);
        }

        /// <summary>Releasing before <see cref="HoldSeconds"/> resets the fill without firing.</summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            Cancel();
        }

        /// <summary>Moving off mid-hold also resets the fill without firing.</summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            Cancel();
        }

        private void Cancel()
        {
            _holding = false;
            _held = 0f;
            SetFill(0f);
        }

        private void SetFill(float amount)
        {
            if (fill != null)
            {
                fill.fillAmount = amount;
            }
        }
    }
}
