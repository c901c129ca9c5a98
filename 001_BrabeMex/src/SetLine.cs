/*
 * Redraws a quadratic Bezier curve through three transforms into the LineRenderer every frame.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class SetLine : MonoBehaviour
{
    private LineRenderer lineRenderer;
    public Transform startPoint;
    public Transform midPoint;
    public Transform endPoint;

    // Start is called before the first frame update
    private void Start()
    {
        lineRenderer = GetComponent<LineRenderer>();
    }

    // Update is called once per frame
    private void Update()
    {
        DrawQuadraticBezierCurve(startPoint.position, midPoint.position, endPoint.position);
    }

    private void DrawQuadraticBezierCurve(Vector3 point0, Vector3 point1, Vector3 point2)
    {
        // The point count is reset to 200 each frame. t advances by 1/200 per point, so the last
        // point sits at t = 0.995 and the curve stops just short of endPoint.
        lineRenderer.positionCount = 200;
        float t = 0f;
        var B = new Vector3(0, 0, 0);
        for (var i = 0; i < lineRenderer.positionCount; i++)
        {
            B = (1 - t) * (1 - t) * point0 + 2f * (1 - t) * t * point1 + t * t * point2;
            lineRenderer.SetPosition(i, B);
            t += 1 / (float)lineRenderer.positionCount;
        }
    }
}
