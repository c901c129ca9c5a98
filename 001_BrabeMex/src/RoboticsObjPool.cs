/*
 * Creates amountToPool inactive copies of objectToPool in Start and hands out the first one that
 * is inactive in the hierarchy.
 */
using System.Collections.Generic;
using UnityEngine;

public class RoboticsObjPool : MonoBehaviour
{
    
    public List<GameObject> pooledObjects;
    public GameObject objectToPool;
    public int amountToPool;

    // Start is called before the first frame update
    void Start()
    {
        pooledObjects = new List<GameObject>();
        GameObject temp;
        for(int i = 0; i < amountToPool; i++)
        {
            temp = Instantiate(objectToPool);
            temp.SetActive(false);
            pooledObjects.Add(temp);
        }
    }


    public GameObject GetPooledObject()
    {
        // Returns null when every pooled object is active; with 3 pooled objects all in use, no
        // new object is created.
        for(int i = 0; i < amountToPool; i++)
        {
            if(!pooledObjects[i].activeInHierarchy)
            {
                return pooledObjects[i];
            }
        }
        return null;
        
    }
}
