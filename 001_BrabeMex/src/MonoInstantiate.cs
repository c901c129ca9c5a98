/*
 * Each Instantiate call spawns a copy of prefab under parent while the object is active, records
 * it in a list and raises onInstantiate. Awake makes parent default to this transform and
 * spawnPoint default to parent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class MonoInstantiate : MonoBehaviour
{
    public GameObject prefab;
    public Transform parent;
    public Transform spawnPoint;

    private List<GameObject> instantiated = new List<GameObject>();
    public UnityEvent onInstantiate;

    private void Awake()
    {
        if(prefab == null) { return; }

        if (parent == null) { parent = transform; }
        if (spawnPoint == null) { spawnPoint = parent; }
    }

    public void Instantiate()
    {
        if (!gameObject.activeInHierarchy) { return; }
        if (prefab == null) { return; }

        // When spawnPoint differs from parent, the copy takes spawnPoint's world position and
        // rotation. Otherwise the parent-only overload places it by the prefab's local transform
        // under parent.
        instantiated.Add(spawnPoint != null && spawnPoint != parent
            ? Object.Instantiate(prefab, spawnPoint.position, spawnPoint.rotation, parent)
            : Object.Instantiate(prefab, parent));
        onInstantiate?.Invoke();
    }
}
