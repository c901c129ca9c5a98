/*
 * When this component is destroyed, it destroys each listed GameObject, skipping entries that are
 * null or already destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class DestroyGameObjectsWhenDestroyed : MonoBehaviour
{
    [SerializeField]
    private List<GameObject> objectsToDestroy = new List<GameObject>();
    
    public void OnDestroy()
    {
        foreach (var go in objectsToDestroy) 
        {
            if (go != null)
                Destroy(go);       
        }
    }
}
