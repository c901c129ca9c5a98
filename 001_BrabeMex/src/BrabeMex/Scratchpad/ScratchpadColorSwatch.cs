using UnityEngine;

namespace BrabeMex.Scratchpad
{
    /// <summary>
    /// Toolbar color button: holds its own color, shows a border when selected.
    /// Assign a <see cref="ScratchpadToolbar"/> and a selected-border child object
    /// in the Inspector — swatches register themselves when enabled.
    /// </summary>
    public class ScratchpadColorSwatch : MonoBehaviour
    {
        [SerializeField] private Color color = Color.black;
        [SerializeField] private ScratchpadToolbar toolbar;
        [SerializeField] private GameObject selectedBorder;

        /// <summary>This swatch's palette color.</summary>
        public Color Color => color;

        private void OnEnable()
        {
            // Swatches without a selected border never register, so the toolbar cannot highlight
            // them.
            if (selectedBorder != null && toolbar != null)
            {
                toolbar.RegisterSwatch(this);
            }
        }

        private void OnDisable()
        {
            // Unregistering is unconditional, so the toolbar must tolerate swatches that were
            // never registered.
            if (toolbar != null)
            {
                toolbar.UnregisterSwatch(this);
            }
        }

        /// <summary>Hook to the button's press/click event.</summary>
        public void Apply()
        {
            if (toolbar != null)
            {
                toolbar.PickColor(color);
            }
        }

        /// <summary>Shows or hides this swatch's selected-border highlight.</summary>
        public void SetSelected(bool on)
        {
            if (selectedBorder != null)
            {
                selectedBorder.SetActive(on);
            }
        }
    }
}
