/*
 * Keeps a pool of FoodSource objects taken from this object's children and registers prefabs with
 * Photon's default prefab pool. Start fills pooledObjects once, in child order. It also adds each
 * prefab in objectsToPool to the DefaultPool resource cache, keyed by the prefab's name. The
 * lookup methods hand out the first entry whose GameObject is inactive in the hierarchy, which is
 * how a free object is told apart from one in use.
 */
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;

public class AnatomyObjectPool : MonoBehaviour
{
    public List<FoodSource> pooledObjects;
    public GameObject[] objectsToPool;
    public int amountToPool;
    private DefaultPool pool;

    void Start()
    {
        pooledObjects = new List<FoodSource>();

        // pool must be a DefaultPool
        pool = PhotonNetwork.PrefabPool as DefaultPool;

        // If PhotonNetwork.PrefabPool is some other pool type, the cast yields null and no prefabs
        // are cached.
        if (pool != null && this.objectsToPool != null)
        {
            foreach (GameObject go in this.objectsToPool)
            {
                // ResourceCache is a dictionary, and Add throws on a duplicate key, so two prefabs
                // with the same name cannot both be registered.
                pool.ResourceCache.Add(go.name, go);
            }
        }

        for(int i = 0; i < transform.childCount; i++)
        {
            pooledObjects.Add(transform.GetChild(i).gameObject.GetComponent<FoodSource>());
        }
    }

    /// <summary>
    /// Returns the first inactive child of the given type, or null when every matching child is
    /// active or none exists.
    /// </summary>
    public FoodSource GetPooledObjectOfType(FoodType foodType)
    {
        for (int i = 0; i < this.pooledObjects.Count; i++)
        {
            if (pooledObjects[i].GetComponent<FoodSource>().foodType == foodType && !this.pooledObjects[i].gameObject.activeInHierarchy)
            {
                return this.pooledObjects[i];
            }
        }

        return null; // could not find matching food object
    }

    /// <summary>
    /// Scans only the first amountToPool entries and returns the first inactive one of any type;
    /// the result follows list order.
    /// </summary>
    public FoodSource GetRandomPooledObject()
    {
        for (int i = 0; i < this.amountToPool; i++)
        {
            if (!this.pooledObjects[i].gameObject.activeInHierarchy)
            {
                return this.pooledObjects[i];
            }
        }

        return null;
    }
}
