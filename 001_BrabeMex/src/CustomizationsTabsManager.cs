/*
 * Shows or hides a menu header's tabs as a group and switches the header between its selected and
 * deselected icons. Hiding deselects each tab first.
 */
using UnityEngine;

public class CustomizationsTabsManager : MonoBehaviour
{
    public GameObject[] menuTabs;
    public GameObject selectedIcon;
    public GameObject deselectedIcon;

    public bool isActive;

    public void DisableAllItems()
    {
        SetSelected(false);

        foreach (var tab in menuTabs)
        {
            // Every entry in menuTabs must carry a PlayerCustTab, and it is deselected before it
            // is hidden.
            tab.GetComponent<PlayerCustTab>().DeselectTab();
            tab.gameObject.SetActive(false);
        }
    }

    public void EnableAllItems()
    {
        SetSelected(true);

        foreach (var tab in menuTabs)
        {
            tab.gameObject.SetActive(true);
        }
    }

    private void SetSelected(bool isSelected)
    {
        selectedIcon.SetActive(isSelected);
        deselectedIcon.SetActive(!isSelected);
    }
}
