/*
 * Builds one UI control per data item from a prefab and wires its change event to a shared
 * callback.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public static class UIUtils
{
    /// <summary>
    /// Returns an array aligned with data. Entries that fail validate stay null, and their controls
    /// are shown disabled with no listener. Buttons pass null as the callback value, Toggles pass
    /// their bool and Sliders their float.
    /// </summary>
    public static TSelectable[] BuildSelectableList<TData, TSelectable>(Action<TData, object?, Selectable> callback, Func<TData, Selectable, string> getString, TData[] data, GameObject buttonPrefab, Transform root, Func<TData, bool>? validate = null) where TSelectable : Selectable
    {
        // The prefab is activated so that clones start active, then deactivated at the end, which
        // leaves the template hidden.
        buttonPrefab.SetActive(true);

        TSelectable[] selectables = new TSelectable[data.Length];

        for (int i = 0; i < data.Length; i++)
        {
            // Copied on each iteration so that each listener closure keeps its own item.
            TData dataRef = data[i];
            TSelectable selectable = UnityEngine.Object.Instantiate(buttonPrefab, root).GetComponent<TSelectable>();
            selectable.GetComponentInChildren<TMP_Text>().text = getString(dataRef, selectable);

            if (validate != null && !validate(dataRef))
            {
                selectable.interactable = false;
                continue;
            }

            selectables[i] = selectable;

            switch (selectable)
            {
                case Button button:
                    button.onClick.AddListener(() => callback(dataRef, null, button));

                    break;
                case Toggle toggle:
                    toggle.onValueChanged.AddListener((value) => callback(dataRef, value, toggle));
                    break;
                case Slider slider:
                    slider.onValueChanged.AddListener((value) => callback(dataRef, value, slider));
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(TSelectable), "Unsupported type");
            }
        }
        buttonPrefab.SetActive(false);
        return selectables;
    }
}
