using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps the options of the Dropdown on this object that can't be chosen: indexesToDisable lists
/// them by index. Choosing a disabled option puts the dropdown back on the last allowed choice.
/// </summary>
[RequireComponent(typeof(Dropdown))]
public class DropdownController : MonoBehaviour
{
    public List<int> indexesToDisable = new List<int>();

    private Dropdown dropdown;
    private int lastAllowed;

    private void Awake()
    {
        dropdown = GetComponent<Dropdown>();
    }

    private void OnEnable()
    {
        if (dropdown != null)
        {
            lastAllowed = dropdown.value;
            dropdown.onValueChanged.AddListener(OnValueChanged);
        }
    }

    private void OnDisable()
    {
        if (dropdown != null)
            dropdown.onValueChanged.RemoveListener(OnValueChanged);
    }

    private void OnValueChanged(int value)
    {
        if (indexesToDisable.Contains(value))
            dropdown.SetValueWithoutNotify(lastAllowed);
        else
            lastAllowed = value;
    }

    public void EnableOption(int index, bool enable)
    {
        if (enable)
            indexesToDisable.Remove(index);
        else if (!indexesToDisable.Contains(index))
            indexesToDisable.Add(index);
    }

    /// <summary>
    /// The option whose text is optionName.
    /// </summary>
    public void EnableOption(string optionName, bool enable)
    {
        if (dropdown == null)
            dropdown = GetComponent<Dropdown>();
        int index = dropdown.options.FindIndex(x => x.text == optionName);
        if (index >= 0)
            EnableOption(index, enable);
    }
}
