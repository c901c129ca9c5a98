/*
 * Makes one list entry the odd one out. DisableAllOtherObjects activates the object at the given
 * index and deactivates every other one; with flip set, it does the opposite.
 */
using System.Collections.Generic;
using UnityEngine;

public class GroupDisable : MonoBehaviour
{
    public List<GameObject> objects;
    public bool flip;

    public void DisableAllOtherObjects(int index)
    {
        int i = 0;
        foreach (GameObject obj in objects)
        {
            // An index outside the list matches no entry, so every object gets the "other" state.
            if (i == index)
            {
                if (!flip)
                {
                    obj.SetActive(true);
                }
                else
                {
                    obj.SetActive(false);
                }
            }
            else
            {
                if (!flip)
                {
                    obj.SetActive(false);
                }
                else
                {
                    obj.SetActive(true);
                }
            }

            i++;
        }
    }
}
