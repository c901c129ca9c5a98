/*
 * Scales this object uniformly by maxDistance divided by its distance to the target, clamped to
 * 0..1, every frame.
 */
using UnityEngine;

public class ScaleWithTargetDistance : MonoBehaviour
{
    [SerializeField]
    private GameObject target;
    [SerializeField, Tooltip("The distance at which the objects scale will be zero, or otherwise disabled.")]
    private float maxDistance;
    [SerializeField]
    private float scaleMultiplier = 1f;
    private Vector2 scaleBetween = new Vector2(0, 1);
    private float currentDistance;
    
    private void Update()
    {
        currentDistance = Vector3.Distance(target.transform.position, transform.position);
        // With maxDistance 2, a distance of 4 gives 0.5, while a distance of 1 gives 2, which
        // clamps to 1. The serialized scaleMultiplier is overwritten each frame.
        scaleMultiplier = Mathf.Clamp(maxDistance / currentDistance, scaleBetween.x, scaleBetween.y);
        transform.localScale = Vector3.one * scaleMultiplier;
    }
}
