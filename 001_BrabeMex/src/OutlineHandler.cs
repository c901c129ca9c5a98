/*
 * Maps outline objects by GameObject name and shows or hides the one whose name matches the
 * grabbed Grabbable. When nothing matches, it logs a warning instead. The hand argument is not
 * used by either handler.
 */
using Autohand;
using System.Collections.Generic;
using UnityEngine;

public class OutlineHandler : MonoBehaviour
{
    public List<Transform> OutlineObjects = new List<Transform>();
    private Dictionary<string, Transform> outlineObjectsDict = new Dictionary<string, Transform>();

    private void Awake()
    {
        // Build dictionary with exact name as encountered
        foreach (var obj in OutlineObjects)

        {
            // Null entries are skipped, and when names repeat, only the first listed object is
            // kept.
            if (obj != null && !outlineObjectsDict.ContainsKey(obj.name))

            {
                outlineObjectsDict[obj.name] = obj;
            }
        }

    }

    public void ActivateOutline(Hand hand, Grabbable grabbable)
    {
        // Matching uses the exact name, so a grabbable whose name differs from its outline
        // object's name finds nothing.
        if (outlineObjectsDict.TryGetValue(grabbable.name, out Transform outlineObject))
        {
            outlineObject.gameObject.SetActive(true);
        }
        else
        {
            Debug.LogWarning("Outline object not found for " + grabbable.name);
        }
    }

    public void DisableOutline(Hand hand, Grabbable grabbable)
    {
        if (outlineObjectsDict.TryGetValue(grabbable.name, out Transform outlineObject))
        {
            outlineObject.gameObject.SetActive(false);
        }
        else
        {
            Debug.LogWarning("Outline object not found for " + grabbable.name);
        }
    }
}
