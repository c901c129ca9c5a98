/*
 * Hides every page, then shows the one at index, which must lie within the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class TKMBPageManager : MonoBehaviour
{
   public List<GameObject> pages;


    public void EnablePage(int index)
    {
        foreach(GameObject go in pages)
        {
            go.SetActive(false);
        }

        pages[index].SetActive(true);

    }

}
