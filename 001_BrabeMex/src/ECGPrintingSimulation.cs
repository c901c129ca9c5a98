using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns strip segments as children and moves them with Rigidbody velocity.
/// </summary>
public class ECGPrintingSimulation : MonoBehaviour
{
    public float speed = 5.0f;
    public GameObject objectPrefab;
    public Vector3 direction = Vector3.forward;
    public float distanceBetweenObjects = 2.0f;

    public bool isEnabled;

    private GameObject previousObject; // Track the previously instantiated object
    private List<Rigidbody> rigidbodies = new List<Rigidbody>(); // List to store rigidbodies

    void Start()
    {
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

        // Velocity is set every frame, so disabling stops the segments at once and enabling starts
        // them again; a segment without a Rigidbody would fail here.
        foreach (Rigidbody rb in rigidbodies)
        {
            if (!isEnabled)
            {
                rb.linearVelocity = direction.normalized * 0;
            }
            else
            {
                // Set the velocity of each rigidbody to move it in the specified direction
                rb.linearVelocity = direction.normalized * speed;
            }
        }
    }

    void InstantiateObject()
    {
        // Nothing removes segments from the list, so it grows by one for every
        // distanceBetweenObjects travelled.
        GameObject obj = Instantiate(objectPrefab, transform.position, gameObject.transform.rotation);
        obj.transform.SetParent(gameObject.transform);
        Rigidbody rb = obj.GetComponent<Rigidbody>();
        rigidbodies.Add(rb); // Add the rigidbody to the list

        // If the Rigidbody component exists, add force in the specified direction
        if (rb != null)
        {
            rb.AddForce(direction.normalized * speed, ForceMode.VelocityChange);
        }

        // Update the previousObject variable to the current instantiated object
        previousObject = obj;
    }

    public void SetEnable(bool value)
    {
        isEnabled = value;
    }
}
