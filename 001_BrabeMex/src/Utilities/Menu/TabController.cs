/*
 * Recolours a tab's fill image to the on or off colour, based on its toggle's current state when
 * OnToggle runs, also in edit mode.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Utilities.Menu
{
    [ExecuteInEditMode]
    public class TabController : MonoBehaviour
    {
        public TextMeshProUGUI label;
        public Toggle toggle;
        public Color off;
        public Color on;

        public Image fill;

        public void OnToggle()
        {
            // The tab is left unchanged when either reference is missing or destroyed.
            if (fill && toggle)
            {
                fill.color = (toggle.isOn ? on : off);
            }
        }
    }
}
