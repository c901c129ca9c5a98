/*
 * Spreads the listed objects evenly around a horizontal circle of the given radius about center,
 * each facing outward. It runs on enable when performOnEnable is set, or from the inspector
 * button.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

public class PlaceObjectsInCircle : MonoBehaviour
{
    [SerializeField]
    private GameObject[] objectsToPlace;
    [SerializeField]
    private float radius = 1;
    [SerializeField]
    private Transform center;
    [SerializeField]
    private bool performOnEnable;

    private void Awake()
    {
        if (center == null) { center = transform; }
    }

    private void OnEnable()
    {
        if (performOnEnable) { Perform(); }
    }

    [Button("Perform")]
    private void Perform()
    {
        if (objectsToPlace == null) { return; }
        if(objectsToPlace.Length == 0) { return; }


        int length = objectsToPlace.Length;
        float angle;
        for (int i = 0; i < length; i++)
        {
            // Angles step by 2π divided by the count, from the +X axis toward +Z. Four objects
            // with radius 2 land at (2,0,0), (0,0,2), (-2,0,0) and (0,0,-2) from center, in world
            // axes, so center's rotation is ignored.
            angle = i * Mathf.PI * 2 / length;
            Vector3 pos = new Vector3(Mathf.Cos(angle) * radius, 0, Mathf.Sin(angle) * radius) + center.transform.position;
            // With radius 0, pos equals the center and this direction becomes the zero vector.
            Vector3 forward = (pos - center.transform.position).normalized;

            objectsToPlace[i].transform.position = pos;
            objectsToPlace[i].transform.forward = forward;
        }
    }
}
