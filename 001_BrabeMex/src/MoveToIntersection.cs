/*
 * Moves this object every frame to the point on the line through PointA and PointB nearest to
 * Target.
 */
using UnityEngine;

public class MoveToIntersection : MonoBehaviour
{

    [SerializeField] Transform pointA;
    [SerializeField] Transform pointB;
    [SerializeField] Transform target;

    public Vector3 PointA => pointA.position;
    public Vector3 PointB => pointB.position;
    public Vector3 Target => target.position;
    public Vector3 Intersection => CalcIntersection(); 


    Vector3 CalcIntersection()
    {
        Vector3 direction = PointB - PointA;
        // t is Target's projection onto the line as a fraction of AB and is not clamped; e.g. A
        // (0,0,0), B (2,0,0), Target (1,1,0) gives t 0.5 and the point (1,0,0).
        float t = Vector3.Dot(direction, Target - PointA) / Vector3.Dot(direction, direction);
        return PointA + (t * direction);
    }

    // Update is called once per frame
    void Update()
    {
        Debug.Log(Intersection);
        transform.position = Intersection;
    }
}
