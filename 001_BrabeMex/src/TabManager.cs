/*
 * Keeps one tab's Toggle on and visible at a time. Start links every Toggle to the ToggleGroup,
 * indexes tabs by id, hides them all and selects the first. SelectTab(string) hides the previous
 * tab before showing the requested one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ToggleGroup))]
public class TabManager : MonoBehaviour
{
    ToggleGroup toggleGroup;

    public List<Tab> tabs = new List<Tab>();
    Dictionary<string, Tab> tabMap = new  Dictionary<string, Tab>();

    Tab selectedTab = null;

    [System.Serializable]
    public class Tab
    {
        public string id; //use this to select tabs later
        public Toggle toggle;
    }

    private void Awake()
    {
        toggleGroup = GetComponent<ToggleGroup>();
    }

    private void Start()
    {
        foreach (var tab in tabs)
        {
            tab.toggle.group = toggleGroup; //make association
            // Dictionary.Add throws on a repeated id, so tab ids must be unique.
            tabMap.Add(tab.id, tab);

            tab.toggle.isOn = false; //refresh each contents
            tab.toggle.gameObject.SetActive(false);
        }

        SelectTab(0); 
    }

    void SelectTab(int index)
    {
        SelectTab(tabs[0].id);
    }

    public void SelectTab(string tabID)
    {
        // An unknown id only logs an error and leaves the current tab shown.
        if (tabMap.ContainsKey(tabID) == false)
        {
            Debug.LogError("No tab with id " + tabID);
            return;
        }

        if (selectedTab != null)
        {
            selectedTab.toggle.isOn = false;
            selectedTab.toggle.gameObject.SetActive(false);
        }

        var tab = tabMap[tabID];
        tab.toggle.isOn = true;
        tab.toggle.gameObject.SetActive(true);
        selectedTab = tab;
    }
}
