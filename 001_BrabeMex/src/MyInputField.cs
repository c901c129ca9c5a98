/*
 * Input field that invokes EventsOnSelected after the standard selection handling has run.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MyInputField : InputField
{
    public UnityEvent EventsOnSelected;
    public string value;
    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);
        EventsOnSelected.Invoke();
    }
}
