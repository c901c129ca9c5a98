/*
 * Turns a single-value Dropdown into a multi-select: each value change adds or removes that index
 * from a list. The caption then lists the chosen option texts, or shows the original caption when
 * none are chosen. Awake must run before selections, because it subscribes to the dropdown, saves
 * the caption and adjusts the item template.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Dropdown))]
public class MultiSelectDropdown : MonoBehaviour
{
    private Dropdown _dropdown;
    private string _originalCaptionText;
    /// <summary>
    /// Indices are kept in the order they were chosen, not sorted, and the caption follows that
    /// order.
    /// </summary>
    private List<int> _selectedIndices = new List<int>(); // List to track selected indices

    private void Awake()
    {
        _dropdown = GetComponent<Dropdown>();
        _dropdown.onValueChanged.AddListener(OnDropdownValueChanged);

        // If the dropdown has no caption Text, the original caption stays null; UpdateCaptionText
        // returns early in that case.
        if (_dropdown.captionText != null)
        {
            _originalCaptionText = _dropdown.captionText.text; // Store the original caption text
        }

        ModifyDropdownItemTemplate();
    }

    private void OnDropdownValueChanged(int index)
    {
        // Choosing an index a second time removes it, so each index appears at most once.
        if (_selectedIndices.Contains(index))
        {
            _selectedIndices.Remove(index);
        }
        else
        {
            _selectedIndices.Add(index);
        }

        UpdateCaptionText();
    }

    private void UpdateCaptionText()
    {
        if (_dropdown.captionText == null) return;

        if (_selectedIndices.Count == 0)
        {
            _dropdown.captionText.text = _originalCaptionText; // Reset to original caption text when no items are selected
            return;
        }

        // Options "A" then "B" build "A, B, ", and the trim leaves "A, B". The trim also strips
        // commas or spaces that end the last option's own text.
        string selectedItemsText = "";
        foreach (int index in _selectedIndices)
        {
            selectedItemsText += _dropdown.options[index].text + ", ";
        }

        // Trim the last comma and space
        selectedItemsText = selectedItemsText.TrimEnd(',', ' ');
        _dropdown.captionText.text = selectedItemsText;
    }

    public List<int> GetSelectedIndices()
    {
        // Returns a copy, so callers cannot change the tracked selection.
        return new List<int>(_selectedIndices);
    }

    private void ModifyDropdownItemTemplate()
    {
        // Looks up the item template by its child path; if the path is absent, nothing is changed.
        var itemTemplate = _dropdown.transform.Find("Template/Viewport/Content/Item");
        if (itemTemplate != null)
        {
            var toggle = itemTemplate.GetComponent<Toggle>();
            if (toggle != null)
            {
                toggle.enabled = true; // Keep the toggle component enabled so cloned items receive clicks
            }
        }
    }
}
