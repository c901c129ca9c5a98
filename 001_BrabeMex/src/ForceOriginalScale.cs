/*
 * Cancels a parent's scaling each frame by dividing the starting local scale by the parent's local
 * scale; an initial scale of (1, 1, 1) under a parent at (2, 4, 1) becomes (0.5, 0.25, 1).
 */
using UnityEngine;

public class ForceOriginalScale : MonoBehaviour
{
    private Vector3 initialScale;

    [SerializeField]
    private Transform parentTransform;

    private void Start()
    {
        initialScale = transform.localScale;
        if (parentTransform == null)
        {
            parentTransform = transform.parent;
        }
    }

    private void Update()
    {
        if (parentTransform != null)
        {
            var scaleOffset = new Vector3(initialScale.x / parentTransform.localScale.x, initialScale.y / parentTransform.localScale.y, initialScale.z / parentTransform.localScale.z);
            transform.localScale = scaleOffset;
        }
    }
}
