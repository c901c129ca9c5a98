/*
 * Receives a TMP_Dropdown together with an integer number.
 */
using TMPro;

public interface ITMPDropdownReceiver
{
    void RegisterDropdown(TMP_Dropdown dropdown, int num);
}
