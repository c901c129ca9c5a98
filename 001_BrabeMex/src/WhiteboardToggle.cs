/*
 * Deactivates every listed text object; no method here turns them back on.
 */
using System.Collections.Generic;
using UnityEngine;

public class WhiteboardToggle : MonoBehaviour
{
    [SerializeField] private List<GameObject> text = new List<GameObject>();

    public void ToggleAllOff()
    { 
        foreach (var item in text)
        {
           item.SetActive(false);
        }
    }

}
