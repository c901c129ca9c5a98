/*
 * Toggles two groups of objects each time any collider enters the trigger. The first entry hides
 * objectsToOcclude and shows objectsToUnocclude, and the next entry swaps them back. The entered
 * flag tracks which way the next entry goes.
 */
using UnityEngine;

public class MedicalManualCulling : MonoBehaviour
{
    [SerializeField] GameObject[] objectsToOcclude;
    [SerializeField] GameObject[] objectsToUnocclude;
    bool entered = false;

    private void OnTriggerEnter(Collider other)
    {
        OccludeObjects();
    }

    void OccludeObjects()
    {
        if (!entered)
        {
            foreach (var o in objectsToOcclude)
            {
                o.SetActive(false);
            }

            foreach (var o in objectsToUnocclude)
            {
                o.SetActive(true);
            }
        
            entered = true;
        }
        else
        {
            foreach (var o in objectsToUnocclude)
            {
                o.SetActive(false);
            }

            foreach (var o in objectsToOcclude)
            {
                o.SetActive(true);
            }
        
            entered = false;
        }
        
    }
}
