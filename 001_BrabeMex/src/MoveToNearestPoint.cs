/*
 * Slides this object toward whichever listed point is nearest to target, rechecking only while
 * changedTransform is flagged as changed, and interpolates with t, which grows by 0.05 a frame
 * until it reaches 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class MoveToNearestPoint : MonoBehaviour
{
    float minDistance = 1000;
    int currentPoint;
    public Transform changedTransform;
    public Transform target;
    public List<Transform> points;
    int previousPoint = 0;
    private float t = 0;

    private void OnEnable()
    {
        currentPoint = 0;
        minDistance = (target.position - points[currentPoint].position).magnitude;
    }

    // Update is called once per frame
    void Update()
    {
        if (changedTransform.hasChanged)
        {
            // The current point's distance is the bar another point must beat, so ties keep the
            // current point.
            minDistance = (target.position - points[currentPoint].position).magnitude;
            int nearest = currentPoint;
            for (int i = 0; i < points.Count; i++)
            {
                if (i != currentPoint)
                {
                    Transform point = points[i];
                    float distance = (target.position - point.position).magnitude;

                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        nearest = i;
                    }
                }

            }
            if (nearest != currentPoint)
            {
                previousPoint = currentPoint;
                currentPoint = nearest;
                // Flipping t keeps the position continuous on a reversal: at t 0.4 from P0 to P1,
                // turning back gives Lerp(P1, P0, 0.6), the same spot.
                t = 1 - t;
            }
        }

        transform.position = Vector3.Lerp(points[previousPoint].position, points[currentPoint].position, t);
        if (t < 1)
        {
            t += 0.05f;
        }
        else
        {
            t = 1;
        }
    }
}
