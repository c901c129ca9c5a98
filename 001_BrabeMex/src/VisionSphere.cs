/*
 * Finds the AnimalVision on this object or a parent and runs a sphere overlap of visionRadius on
 * each physics step. That sphere is drawn in translucent red while the object is selected.
 */
using UnityEngine;

public class VisionSphere : MonoBehaviour
{
    [SerializeField]
    private float visionRadius = 2f;
    
    private AnimalVision animalVision;
    
    private void FixedUpdate()
    {
        Physics.OverlapSphere(transform.position, visionRadius);
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1.0f, 0.0f, 0.0f, 0.25f);
        Gizmos.DrawSphere(transform.position, visionRadius);
    }

    private void Awake()
    {
        animalVision = GetComponentInParent<AnimalVision>();
    }
}
