/*
 * Each frame, keeps a LineRenderer's widthMultiplier equal to a base width times the largest local
 * scale axis of its parent. When UseGrandparent is set and a grandparent exists, that
 * grandparent's scale is used instead.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class ScaleLineWithParent : MonoBehaviour
{
    private LineRenderer lineRenderer;
    private Transform cachedTransform;
    public float OriginalWidth = 1f;
    public bool InheritWidth = false;
    public bool UseGrandparent = false;

    void Start()
    {
        cachedTransform = transform;
        lineRenderer = GetComponent<LineRenderer>();
        if (!InheritWidth)
        {
            OriginalWidth = lineRenderer.widthMultiplier;
        }
    }

    void Update()
    {
        Transform parent = cachedTransform.parent;
        if (parent == null)
            return;

        Transform reference = parent;
        if (UseGrandparent && parent.parent != null)
        {
            reference = parent.parent;
        }

        Vector3 lossyScale = reference.localScale;
        // Example: base 0.02 and reference scale (1, 3, 2) give 0.06. Without a parent the width
        // is left untouched.
        float maxParentScale = Mathf.Max(lossyScale.x, Mathf.Max(lossyScale.y, lossyScale.z));
        float newWidth = OriginalWidth * maxParentScale;

        if (lineRenderer.widthMultiplier != newWidth)
        {
            lineRenderer.widthMultiplier = newWidth;
        }
    }
}
