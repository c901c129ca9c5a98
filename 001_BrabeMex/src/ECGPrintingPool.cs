/*
 * Emits copies of a prefab at this transform and slides them along a direction, reusing a pool of
 * ten instances created in Start. A new copy is placed whenever the last placed one is
 * distanceBetweenObjects away. Movement happens only after SetEnable(true).
 */
using System.Collections.Generic;
using UnityEngine;

public class ECGPrintingPool : MonoBehaviour
{
    public float speed = 5.0f;
    public GameObject objectPrefab;
    public Vector3 direction = Vector3.forward;
    public float distanceBetweenObjects = 2.0f;
    private bool isEnabled;

    private GameObject previousObject; // Track the previously instantiated object
    
    private List<GameObject> objectPool = new List<GameObject>();
    private int poolIndex;

    void Start()
    {
        for (int i = 0; i < 10; i++)
        {
            GameObject obj = Instantiate(objectPrefab);
            obj.SetActive(false);
            objectPool.Add(obj);
        }
        
        // Instantiate the first object when the scene starts
        InstantiateObject();
    }

    void Update()
    {
        // Check if the previous object has moved far enough away
        if (previousObject != null && Vector3.Distance(transform.position, previousObject.transform.position) >= distanceBetweenObjects)
        {
            InstantiateObject();
        }

        // Move each instantiated object in the specified direction
        foreach (var obj in objectPool)
        {
            if (obj.activeSelf && isEnabled == true)
            {
                Vector3 newPosition = obj.transform.position + direction.normalized * speed * Time.deltaTime;
                obj.transform.position = newPosition;
            }
        }
    }

    void InstantiateObject()
    {
        GameObject obj;
        if (poolIndex < objectPool.Count)
        {
            obj = objectPool[poolIndex];
        }
        else
        {
            obj = Instantiate(objectPrefab);
            objectPool.Add(obj);
        }
        
        obj.transform.position = transform.position;
        obj.SetActive(true);
        previousObject = obj;
        // The index wraps around the pool, so after ten placements the oldest copy is moved back
        // to the start. For example, index 9 with 10 objects gives (9 + 1) % 10 = 0.
        poolIndex = (poolIndex + 1) % objectPool.Count;
    }

    public void SetEnable(bool value)
    {
        isEnabled = value;
    }
}
