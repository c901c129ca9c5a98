using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the objects that are inside its trigger; a prop reset (ResetPrefab) empties the list.
/// </summary>
public class CollisionTracker : MonoBehaviour
{
    public List<GameObject> triggerObjects = new List<GameObject>();

    private void OnTriggerEnter(Collider other)
    {
        if (!triggerObjects.Contains(other.gameObject))
            triggerObjects.Add(other.gameObject);
    }

    private void OnTriggerExit(Collider other)
    {
        triggerObjects.Remove(other.gameObject);
    }
}
