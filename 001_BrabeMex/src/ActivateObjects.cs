/*
 * Switches every GameObject in the inspector-filled toActivate list on with DoActivation or off
 * with DoDeactivation, walking the list in order.
 */
using System.Collections.Generic;
using UnityEngine;

public class ActivateObjects : MonoBehaviour
{
    [SerializeField]
    private List<GameObject> toActivate = new List<GameObject>();

    public void DoActivation() {
        foreach (GameObject item in toActivate) {
            item.SetActive(true);
        }
    }

    public void DoDeactivation()
    {
        foreach (GameObject item in toActivate)
        {
            item.SetActive(false);
        }
    }
}
