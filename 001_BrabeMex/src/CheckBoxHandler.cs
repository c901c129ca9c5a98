/*
 * Provides single-choice checkboxes. SelectBox unchecks the previously chosen Checkbox, checks the
 * new one and raises OnSelected. Separately, TriggerEvent runs the UnityEvent whose configured
 * integer matches the given value.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Checkbox : MonoBehaviour
{
    [SerializeField]
    private GameObject check;
    public UnityEvent OnChecked;

    public void CheckBox(bool on)
    {
        check.SetActive(on);
        if (on) OnChecked?.Invoke();
    }
}

public class CheckboxHandler : MonoBehaviour
{
    private Checkbox checkedBox;
    public UnityEvent OnSelected;
    public void SelectBox(Checkbox box)
    {
        // Reselecting the already checked box skips the uncheck, but CheckBox(true) still runs and
        // OnChecked fires again.
        if(checkedBox != box && checkedBox != null)
        {
            checkedBox.CheckBox(false);
        }

        checkedBox = box;
        box.CheckBox(true);
        OnSelected?.Invoke();
    }

    public List<CheckboxEvent> events = new();

    public void TriggerEvent(int value)
    {
        // Find returns the first match, so with duplicate values only the earliest entry runs.
        // When there is no match it returns a default struct whose null CustomEvent makes the call
        // do nothing.
        events.Find(t => t.GetEventValue == value).CustomEvent?.Invoke();
    }
}

[System.Serializable]
public struct CheckboxEvent
{
    [SerializeField] private int eventValue;
    public UnityEvent CustomEvent;

    public int GetEventValue => eventValue;
}
