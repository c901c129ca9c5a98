/*
 * Represents one entry in a VXRLDropdown list. Initialize stores the owning dropdown and the
 * entry's index, and shows the text in either the placeholder label or the normal label. It also
 * hooks the button so that a click calls SelectItem on the dropdown with that index. SetSelected
 * shows or hides the indicator.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VXRLDropdownItem : MonoBehaviour
{
    [SerializeField] private Button button;
    [SerializeField] private TMP_Text label;
    [SerializeField] private TMP_Text placeholderLabel;
    [SerializeField] private Image selectedIndicator;

    private VXRLDropdown parentDropdown;
    private int itemIndex;

    public void Initialize(VXRLDropdown dropdown, int index, string text, bool isPlaceholder)
    {
        parentDropdown = dropdown;
        itemIndex = index;
        
        // Without a placeholderLabel, placeholder text falls back to the normal label.
        if (isPlaceholder && placeholderLabel)
        {
            placeholderLabel.text = text;
            placeholderLabel.gameObject.SetActive(true);
            label.gameObject.SetActive(false);
        }
        else
        {
            label.text = text;
            label.gameObject.SetActive(true);
            if (placeholderLabel)
            {
                placeholderLabel.gameObject.SetActive(false);
            }
        }
        
        button.onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        parentDropdown.SelectItem(itemIndex);
    }

    public void SetSelected(bool selected)
    {
        // The indicator is optional; when it is unassigned, selection changes have no visual
        // effect.
        if (selectedIndicator)
        {
            selectedIndicator.enabled = selected;
        }
    }
}
