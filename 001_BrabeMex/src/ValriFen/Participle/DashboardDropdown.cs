/*
 * Extends the UI dropdown so each click raises dropdownOpenEvent with its pointer data before the
 * normal click handling.
 */
using ValriFen.Participle;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ValriFen.Participle
{
    public class DashboardDropdown : Dropdown
    {
        public class OnDropdownOpen : UnityEngine.Events.UnityEvent<PointerEventData> { }
        public OnDropdownOpen dropdownOpenEvent = new OnDropdownOpen();

        public override void OnPointerClick(PointerEventData eventData)
        {
            if (dropdownOpenEvent != null)
                dropdownOpenEvent.Invoke(eventData);
            // Called last, so the list opens with any options that listeners have just set.
            base.OnPointerClick(eventData);
        }
    }
}
