/*
 * Moves this object along a chain of waypoint transforms at a constant world speed, starting after
 * a six-second delay. Each segment is eased by a curve, and the object can turn toward a look
 * target. Start launches the delay and prepares the first segment. Update then advances a
 * per-segment progress value and, past 1, moves to the next waypoint: it wraps to the first when
 * looping, or stops after the last otherwise.
 */
using UnityEngine;
using System.Collections;

public class CameraRails : MonoBehaviour
{
    public Transform[] waypoints;
    public float speed = 2f;
    public AnimationCurve easingCurve;
    [SerializeField] bool loop = true;

    private int currentWaypoint = 0;
    private int nextWaypoint = 1;
    private float segmentT = 0f;
    private float segmentDistance = 1f;

    private bool isReady = false;

    [SerializeField] Transform lookTarget;

    void Start()
    {
        StartCoroutine(WaitUntilReady());
        InitializeSegment();
    }

    private IEnumerator WaitUntilReady()
    {
        yield return new WaitForSeconds(6f);
        isReady = true;
    }

    void InitializeSegment()
    {
        // Fewer than two waypoints leaves no segment to travel, and Update checks the same bound.
        if (waypoints.Length < 2) return;

        currentWaypoint = currentWaypoint % waypoints.Length;
        // The modulo wraps the segment after the last waypoint back to waypoint 0.
        nextWaypoint = (currentWaypoint + 1) % waypoints.Length;

        segmentT = 0f;
        // Consecutive waypoints must not share a position, or Update divides by a zero distance.
        segmentDistance = Vector3.Distance(
            waypoints[currentWaypoint].position,
            waypoints[nextWaypoint].position
        );
    }

    void Update()
    {
        if (!isReady || waypoints.Length < 2) return;

        float distanceToMove = speed * Time.deltaTime;
        // This turns world speed into a segment fraction: at speed 2 on a 10-unit segment it adds
        // 0.2 per second, so the segment takes 5 seconds.
        float segmentSpeed = distanceToMove / segmentDistance;
        segmentT += segmentSpeed;

        float moveT = easingCurve.Evaluate(segmentT);

        Vector3 fromPos = waypoints[currentWaypoint].position;
        Vector3 toPos = waypoints[nextWaypoint].position;
        transform.position = Vector3.Lerp(fromPos, toPos, moveT);

        // Apply easing to rotation as well
        if (lookTarget != null)
        {
            Quaternion targetRotation = Quaternion.LookRotation(lookTarget.position - transform.position);
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, moveT);
        }

        // Any overshoot past 1 is dropped, because InitializeSegment resets segmentT to 0.
        if (segmentT >= 1f)
        {
            // Check if we just completed the last segment
            bool isLastSegment = (nextWaypoint == waypoints.Length - 1);

            currentWaypoint = nextWaypoint;

            if (!loop && isLastSegment)
            {
                isReady = false;
                return;
            }

            // Called after currentWaypoint has advanced, so the reached waypoint becomes the start
            // of the next segment.
            InitializeSegment();
        }
    }
}
