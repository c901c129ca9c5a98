/*
 * Places copies of one widget prefab into free slots and moves the dashboard's first four widgets
 * into the dashboard panel. SetWidget claims a slot through getNextEmpty and records each copy in
 * the shared WidgetDashboard list, which CreateDashboard reads.
 */
using System.Collections.Generic;
using UnityEngine;

public class WidgetSelect : MonoBehaviour
{
    [SerializeField] private WidgetDashboard dashboard;
    [SerializeField] private WidgetSlot[] slots;
    [SerializeField] private GameObject widget;
    [SerializeField] private GameObject leftPanel,rightPanel,dashPanel;
    [SerializeField] private GameObject[] dashSlots;
    private GameObject destinationSlot;
    private List<GameObject> currentWidgets = new List<GameObject>();
    /// <summary>
    /// Marks the slot taken before returning it, so calls fill slots in array order; null once
    /// every slot is full.
    /// </summary>
    GameObject getNextEmpty(){
        foreach (WidgetSlot slot in slots)
        {
            if (slot.empty){
                slot.empty = false;
                Debug.Log("Returning Next Empty Slot -> " + slot.gameObject.name);
                return slot.gameObject;
            }
            
        }
        return null;

    }
    public void SetWidget() {
        destinationSlot = getNextEmpty();
        if(destinationSlot!=null){
            GameObject go = Instantiate(widget, destinationSlot.transform.position,destinationSlot.transform.rotation);
            go.transform.SetParent(destinationSlot.transform);
            go.transform.localScale = new Vector3(1,1,1);
            // Unity adds "(Clone)" to the copy's name, so the prefab's name is stored instead.
            go.GetComponent<Widget>().widgetName = widget.name;
            dashboard.widgets.Add(go);
            currentWidgets.Add(go);
        }
    }
    public void CreateDashboard(){
        leftPanel.SetActive(false);
        rightPanel.SetActive(false);
        dashPanel.SetActive(true);
        // Needs at least four widgets in the dashboard list and four dashSlots.
        for (int i = 0; i < 4; i++)
        {
            GameObject temp = dashboard.widgets[i];
            temp.transform.position = dashSlots[i].transform.position;
            temp.transform.SetParent(dashSlots[i].transform);
            temp.transform.localScale = new Vector3(1,1,1);
        }

    }
}
