/*
 * Shows or hides a single object, or, in list mode, activates one object from a list and
 * deactivates all the others.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;

public class ToggleGameObject : MonoBehaviour
{
    [SerializeField] private bool multipleObjects;
    [SerializeField][HideIf("multipleObjects")]private GameObject objectToToggle;
    [SerializeField][ShowIf("multipleObjects")]private List<GameObject> objectsToToggle = new List<GameObject>();
    public bool toggle;

    public void ToggleObject()
    {
        // Flips according to the toggle field, not the object's actual active state, and only
        // affects the single object.
        if (!toggle)
        {
            objectToToggle.SetActive(true);
            toggle = true;
        }
        else
        {
            objectToToggle.SetActive(false);
            toggle = false;
        }
    }

    public void EnableOnlyOneObjectInList(GameObject obj)
    {
        if(!multipleObjects)
        {
            Debug.LogWarning("You're not using a list");
            return;
        }
        // If obj is not in the list, every object in the list ends up inactive.
        foreach(GameObject go in objectsToToggle)
        {
            if(go != obj)
            {
                go.SetActive(false);
            }
            else
            {
                go.SetActive(true);
            }
        }
    }

    public void DisableAllObjectsInList()
    {
        // Does not check multipleObjects, so it acts on the list in either mode.
        foreach (GameObject go in objectsToToggle)
        {
            go.SetActive(false);
        }
    }
}
