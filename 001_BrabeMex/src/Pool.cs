/*
 * Creates poolSize inactive copies of the prefab at Start and hands them out round-robin.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Pool : MonoBehaviour
{
    [SerializeField]
    GameObject prefab;

    [SerializeField]
    int poolSize;

    Queue<GameObject> pooled = new Queue<GameObject>();

    void Start()
    {
        for (int i = 0; i < poolSize; ++i)
        {
            GameObject go = Instantiate(prefab);
            go.SetActive(false);
            pooled.Enqueue(go);
        }
    }

    public GameObject GetPooledObject()
    {
        // Rotates the queue instead of removing from it, so an object can be handed out again
        // while in use; an empty pool throws.
        GameObject go = pooled.Dequeue();
        pooled.Enqueue(go);
        return go;
    }
}
