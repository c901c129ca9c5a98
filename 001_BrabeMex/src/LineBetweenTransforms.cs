/*
 * Draws a LineRenderer through the listed transforms in array order and refreshes every point each
 * frame, including in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(LineRenderer))]
public class LineBetweenTransforms : MonoBehaviour
{
    public Transform[] transforms;
    public float lineWidth = 0.01f;
    private LineRenderer _lineRenderer;

    void Start()
    {
        _lineRenderer = GetComponent<LineRenderer>();
        // The point count is taken once here from the array length, and Update writes one point
        // per array entry.
        _lineRenderer.positionCount = transforms.Length;
        _lineRenderer.widthMultiplier = lineWidth;
    }

    void Update()
    {
        for (int i = 0; i < transforms.Length; i++)
        {
            _lineRenderer.SetPosition(i, transforms[i].position);
        }
    }
}
