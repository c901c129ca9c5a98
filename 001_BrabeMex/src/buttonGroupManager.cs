/*
 * Disables the clicked button and re-enables every other button in the group.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class buttonGroupManager : MonoBehaviour
{

    public List<Button> group;

    /// <summary>
    /// Needs a Button on the same GameObject; that button stays disabled even if it is in the list.
    /// </summary>
    public void enableGroupOnClick() {
        Button button = GetComponent<Button>();
        button.interactable = false;
        foreach (Button b in group){
            if(GetComponent<Button>() != b){
                b.interactable = true;
            }
        }
    }

}
