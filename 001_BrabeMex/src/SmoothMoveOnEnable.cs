/*
 * After each enable, eases this object toward Destination's position with SmoothDamp and turns it
 * toward Destination's rotation, stopping both once within EndingDistance.
 */
using UnityEngine;

public class SmoothMoveOnEnable : MonoBehaviour
{
    public Transform Destination;
    [SerializeField]
    private float SmoothTime;
    private Vector3 velocity = Vector3.zero;
    [SerializeField]
    private float EndingDistance = 0.1f;
    [SerializeField]
    private bool done;

    void OnEnable()
    {
        done = false;
    }

    private void LateUpdate()
    {
        if (!done)
        {
            this.transform.position = Vector3.SmoothDamp(this.transform.position, Destination.position, ref velocity, SmoothTime);
            // SmoothTime also acts as the maximum degrees turned per frame here, so rotation can
            // still be unfinished when the distance check stops movement.
            this.transform.rotation = Quaternion.RotateTowards(this.transform.rotation, Destination.rotation, SmoothTime);
        }
        // This check runs even after done is set, and only OnEnable clears done again.
        if(Vector3.Distance(this.transform.position, Destination.position) <= EndingDistance)
        {
            done = true;
        }
    }
}
