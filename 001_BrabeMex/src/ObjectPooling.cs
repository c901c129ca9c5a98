using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns pooled objects one after another, moves each until it rises above y 10, then reuses it.
/// </summary>
public class ObjectPooling : MonoBehaviour
{
    public int poolSize = 10; 
    public GameObject objectPrefab; // prefab of the object to be spawned/pooled
    public float moveSpeed = 5f; // set how fast the image will move in unity units
    private List<GameObject> objectPool = new List<GameObject>();
    private int currentSpawnIndex = 0;

    void Start()
    {
        for (int i = 0; i < poolSize; i++)
        {
            GameObject obj = Instantiate(objectPrefab);
            obj.SetActive(false);
            objectPool.Add(obj);
        }

        StartCoroutine(SpawnAndMoveObjects());
    }

    IEnumerator SpawnAndMoveObjects()
    {
        while (true)
        {
            GameObject currentObject = objectPool[currentSpawnIndex];
            currentObject.SetActive(true);
            currentObject.transform.position = transform.position;

            // Only one object is moving at a time; the next object is not spawned until this one
            // is switched off.
            while (currentObject.activeSelf)
            {
                currentObject.transform.Translate(Vector3.forward * moveSpeed * Time.deltaTime);
                // Only height is checked, so an object whose forward movement never raises it
                // keeps moving forever and stalls the pool.
                if (currentObject.transform.position.y > 10f) // if the image is out of frame or if image goes past 10 units in the cartesian system, it will turn off and be added back to the poll.
                {
                    currentObject.SetActive(false);
                }
                yield return null;
            }

            currentSpawnIndex = (currentSpawnIndex + 1) % poolSize; // prepare for next object from the pool to be spawned/instantiated
            yield return new WaitForSeconds(0.1f); // wait for 0.1 before spawning new object.
        }
    }
}
