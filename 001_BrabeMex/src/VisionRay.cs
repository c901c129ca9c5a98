/*
 * Registers itself with the AnimalVision found on this object or a parent. It then casts a ray
 * forward up to visionDistance on each physics step, and the ray is drawn in red while the object
 * is selected.
 */
using UnityEngine;

public class VisionRay : MonoBehaviour
{
    [SerializeField]
    private float visionDistance = 4f;

    private AnimalVision animalVision;
    
    
    private void FixedUpdate()
    {
        Physics.Raycast(transform.position, transform.forward, visionDistance);
    }

    private void OnDrawGizmosSelected()
    {
        Debug.DrawRay(transform.position, transform.forward * visionDistance, Color.red);
    }

    private void Awake()
    {
        animalVision = GetComponentInParent<AnimalVision>();
        animalVision.AddRay(this);
    }
}
