/*
 * Simulates two rope ends linked over a pulley. When a held end moves vertically, the other end
 * moves the same distance the opposite way, and the tracked rope lengths shift by that distance so
 * their sum stays fixed. Neither length may go below zero, and a move that would do so is undone.
 * Grabbing makes an end non-kinematic, and the last hand releasing it makes it kinematic again and
 * pins it at its last tracked height.
 */
using Autohand;
using UnityEngine;

public class AgriculturePulley : MonoBehaviour
{
    public CapsuleCollider ropeColliderA, ropeColliderB;
    private Grabbable grabbableA, grabbableB;
    public Transform staticEndA, staticEndB, dynamicEndA, dynamicEndB;

    /// <summary>
    /// Tracked lengths, set to the straight-line distances in Start; afterwards only the vertical
    /// deltas change them.
    /// </summary>
    private float currentLengthA, currentLengthB;

    /// <summary>
    /// Heights of the dynamic ends at the end of the previous update, used to measure this frame's
    /// movement.
    /// </summary>
    private float lastAPos, lastBPos;


    private void Awake()
    {
        grabbableA = dynamicEndA.GetComponent<Grabbable>();
        grabbableB = dynamicEndB.GetComponent<Grabbable>();
    }

    private void Start()
    {
        grabbableA.OnReleaseEvent += OnRelease;
        grabbableB.OnReleaseEvent += OnRelease;
        grabbableA.OnGrabEvent += OnGrab;
        grabbableB.OnGrabEvent += OnGrab;

        lastAPos = dynamicEndA.position.y;
        lastBPos = dynamicEndB.position.y;

        currentLengthA = Vector3.Distance(staticEndA.position, dynamicEndA.position);
        currentLengthB = Vector3.Distance(staticEndB.position, dynamicEndB.position);
    }

    public void UpdateRopeLength()
    {
        ropeColliderA.transform.position = Vector3.Lerp(staticEndA.position, dynamicEndA.position, .5f);
        ropeColliderB.transform.position = Vector3.Lerp(staticEndB.position, dynamicEndB.position, .5f);
        // Each collider sits at its rope's midpoint with a height of half the end-to-end distance.
        ropeColliderA.height = Vector3.Distance(staticEndA.position, dynamicEndA.position) * .5f;
        ropeColliderB.height = Vector3.Distance(staticEndB.position, dynamicEndB.position) * .5f;
        
        if (!grabbableA.body.isKinematic)
        {
            var _deltaA = dynamicEndA.position.y - lastAPos;
            if(_deltaA != 0)
            {
                // Example: with lengths A 2 and B 1, A rises by 0.3, so A becomes 1.7, B becomes
                // 1.3 and B drops 0.3. If A instead dropped by 1.5, B would reach -0.5, so A is
                // put back at lastAPos.
                if (currentLengthA - _deltaA >= 0 && currentLengthB + _deltaA >= 0)
                {
                    dynamicEndB.position -= new Vector3(0, _deltaA, 0);
                    currentLengthB += _deltaA;
                    currentLengthA -= _deltaA;
                }
                else
                {
                    dynamicEndA.transform.position = new Vector3(dynamicEndA.transform.position.x, lastAPos,dynamicEndA.transform.position.z);
                }
            }
        }

        if (!grabbableB.body.isKinematic)
        {
            var _deltaB = dynamicEndB.position.y - lastBPos;
            if (_deltaB != 0)
            {
                if (currentLengthB - _deltaB >= 0 && currentLengthA + _deltaB >= 0)
                {
                    dynamicEndA.position -= new Vector3(0, _deltaB, 0);
                    currentLengthA += _deltaB;
                    currentLengthB -= _deltaB;
                }
                else dynamicEndB.transform.position = new Vector3(dynamicEndB.transform.position.x, lastBPos,dynamicEndB.transform.position.z);
            }
        }

        // Recorded after both adjustments, so the next frame measures only new movement, including
        // the scripted shift of the other end.
        lastAPos = dynamicEndA.position.y;
        lastBPos = dynamicEndB.position.y;
    }
    

    private void LateUpdate()
    {
        UpdateRopeLength();
    }
    
    public void OnRelease(Hand hand, Grabbable grabbable)
    {
        // Ignores the release while another hand still holds the end.
        if (grabbable.HeldCount() > 0) return;
        
        grabbable.body.isKinematic = true;
        if (grabbable == grabbableA) grabbable.transform.position = new Vector3(grabbable.transform.position.x, lastAPos, grabbable.transform.position.z);
        if (grabbable == grabbableB) grabbable.transform.position = new Vector3(grabbable.transform.position.x, lastBPos, grabbable.transform.position.z);
    }

    public void OnGrab(Hand hand, Grabbable grabbable)
    {
        grabbable.body.isKinematic = false;
    }
}
