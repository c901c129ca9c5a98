/*
 * Moves a rigidbody through a repeating wander cycle. The Wander coroutine sets flags that Update
 * applies each frame, in this order: wait, accelerate forward, decelerate to a stop, wait, then
 * turn left or right. While walking, a wall ahead, or missing ground when RequireGrounded is set,
 * stops all coroutines and runs ReactAndTurn, which turns left and then starts wandering again.
 * InControl gates movement, turning and obstacle reactions, but speed keeps ramping without it.
 * The ground ray supplies the floor normal used to tilt the walking direction and to align the
 * Visual child.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class WanderingAI : MonoBehaviour
{
    private Rigidbody rb;

    [Range(0.1f, 50f)]
    public float moveSpeed = 3f;
    [Range(0.1f, 10f)]
    [SerializeField]
    private float acceleration = 0.5f;
    /// <summary>
    /// Ramped by acceleration per second and clamped between 0 and moveSpeed.
    /// </summary>
    public float CurrentSpeed;

    [Range(0.1f, 100f)]
    [SerializeField]
    private float RotationSpeed = 100f;
    [Range(0.1f, 5f)]
    [SerializeField]
    private float MinrotTime = 1f;
    [Range(0.1f, 5f)]
    [SerializeField]
    private float MaxrotTime = 3f;

    [Range(0.1f, 5f)]
    [SerializeField]
    private float MinrotateWaitTime = 1f;
    [Range(0.1f, 5f)]
    [SerializeField]
    private float MaxrotateWaitTime = 4f;

    [Range(0.1f, 5f)]
    [SerializeField]
    private float MinwalkWait = 1f;
    [Range(0.1f, 5f)]
    [SerializeField]
    private float MaxwalkWait = 4f;
    [Range(0.1f, 5f)]
    [SerializeField]
    private float MinwalkTime = 1f;
    [Range(0.1f, 5f)]
    [SerializeField]
    private float MaxwalkTime = 5f;

    /// <summary>
    /// Both values are seconds: the pause before turning after an obstacle, and how long that turn
    /// lasts.
    /// </summary>
    public float ReactionTime = 0.5f;
    public float TurnTime = 1;

    public bool RequireGrounded;
    /// <summary>
    /// True while a Wander cycle runs; Update starts a new cycle whenever it is false.
    /// </summary>
    [SerializeField]
    bool isWandering;
    [SerializeField]
    bool isRotatingLeft;
    [SerializeField]
    bool isRotatingRight;
    [SerializeField]
    bool isWalking;
    [SerializeField]
    bool isAccelerating;

    /// <summary>
    /// Gates turning, moving, obstacle reactions and surface alignment.
    /// </summary>
    public bool InControl;

    [ShowIf(nameof(RequireGrounded))]
    public bool alignToSurface;
    [ShowIf(nameof(RequireGrounded))]
    public LayerMask groundLayer;
    [ShowIf(nameof(RequireGrounded))]
    [SerializeField] private Transform Visual;
    [ShowIf(nameof(alignToSurface))]
    public float alignSpeed = 5;

    [SerializeField] Transform GroundChecker;
    [SerializeField] Transform WallChecker;
    public float checkGroundDistance = 1, checkWallDistance = 1;

    [SerializeField] bool Grounded;
    /// <summary>
    /// Rewritten every frame by GroundCheck; after a miss it holds a default hit with a zero normal
    /// and point.
    /// </summary>
    RaycastHit FloorHit;

    private void Start()
    {
        rb = GetComponent<Rigidbody>();
    }

    public void SetControl(bool toggle)
    {
        InControl = toggle;
    }
    private void Update()
    {
        GroundCheck();

        // Scaling by deltaTime here means the later multiplication by CurrentSpeed gives a
        // per-frame step; for example, a speed of 3 at 0.02 s moves 0.06 units. Projecting onto
        // the floor normal makes the step follow slopes.
        walkingDirection = this.transform.forward * Time.deltaTime;
        walkingDirection = Vector3.ProjectOnPlane(walkingDirection, FloorHit.normal);

        if (!isWandering)
        {
            StartCoroutine(Wander());
        }
        if (isRotatingRight && InControl)
        {
            // Turns at RotationSpeed degrees per second.
            transform.Rotate(transform.up * Time.deltaTime * RotationSpeed, Space.Self);
        }
        if (isRotatingLeft && InControl)
        {
            transform.Rotate(transform.up * Time.deltaTime * -RotationSpeed, Space.Self);
        }
        if (isWalking)
        {
            // Moves only where the ground ray hits, unless grounding is not required.
            if (IsGroundBelow() || !RequireGrounded)
            {
                if (InControl)
                {
                    rb.MovePosition(rb.position + walkingDirection * CurrentSpeed);
                }
            }
        }

        if (isWalking)
        {
            if (IsWallAhead() || (!IsGroundBelow() && RequireGrounded))
            {
                if (InControl)
                {
                    // Also stops the running Wander and leaves isWandering true, so Update cannot
                    // start a second cycle alongside ReactAndTurn. Walking is off before any turn
                    // starts, so no rotation flag can be left set here.
                    StopAllCoroutines();
                    StartCoroutine(ReactAndTurn());
                }
            }
        }

        // Ramping runs whether or not InControl is set. For example, with acceleration 0.5 and
        // moveSpeed 3, reaching full speed takes 6 seconds.
        if (isAccelerating)
        {
            CurrentSpeed += acceleration * Time.deltaTime;
            CurrentSpeed = Mathf.Clamp(CurrentSpeed, 0, moveSpeed);
        }
        else
        {
            CurrentSpeed -= acceleration * Time.deltaTime;
            CurrentSpeed = Mathf.Clamp(CurrentSpeed, 0, moveSpeed);
        }

        if (InControl && RequireGrounded && alignToSurface)
        {
            if (IsGroundBelow())
            {
                Visual.rotation = Quaternion.Slerp(Visual.rotation, Quaternion.LookRotation(walkingDirection, FloorHit.normal), Time.deltaTime * alignSpeed);
                // Snaps the visual's height to the floor hit, while its rotation eases toward the
                // surface.
                Visual.position = new Vector3(Visual.position.x, FloorHit.point.y, Visual.position.z);
            }
            else
            {
                // Without ground, the visual eases back upright at RotationSpeed as its slerp
                // rate.
                Visual.rotation = Quaternion.Slerp(Visual.rotation, Quaternion.LookRotation(this.transform.forward, Vector3.up), Time.deltaTime * RotationSpeed);
            }
        }

    }

    IEnumerator Wander()
    {
        // All durations for one cycle are drawn once, at its start.
        float rotTime = Random.Range(MinrotTime, MaxrotTime);
        float rotateWait = Random.Range(MinrotateWaitTime, MaxrotateWaitTime);
        // The integer overload of Random.Range excludes the maximum, so this is 1 (left) or 2
        // (right).
        float rotateLorR = Random.Range(1, 3);
        float walkWait = Random.Range(MinwalkWait, MaxwalkWait);
        float walkTime = Random.Range(MinwalkTime, MaxwalkTime);

        isWandering = true;

        yield return new WaitForSeconds(walkWait);

        isWalking = true;
        isAccelerating = true;

        yield return new WaitForSeconds(walkTime);

        isAccelerating = false;

        // The walk ends only after deceleration reaches zero; from a speed of 3 with acceleration
        // 0.5 this takes 6 seconds.
        yield return new WaitUntil(() => CurrentSpeed <= 0);


        isWalking = false;

        yield return new WaitForSeconds(rotateWait);

        if (rotateLorR == 1)
        {
            isRotatingLeft = true;
            yield return new WaitForSeconds(rotTime);
            isRotatingLeft = false;
        }

        if (rotateLorR == 2)
        {
            isRotatingRight = true;
            yield return new WaitForSeconds(rotTime);
            isRotatingRight = false;
        }

        isWandering = false;

    }


    Vector3 walkingDirection;

    IEnumerator ReactAndTurn()
    {

        // Clearing walking first also prevents this from being triggered again while it runs.
        isWalking = false;
        isAccelerating = false;

        yield return new WaitForSeconds(ReactionTime);

        isRotatingLeft = true;

        yield return new WaitForSeconds(TurnTime);
        isRotatingLeft = false;

        // While ground is still missing, it turns left again and repeats until the ray finds
        // ground.
        if (RequireGrounded)
        {
            if (IsGroundBelow())
            {
                StartCoroutine(Wander());
            }
            else
            {
                StartCoroutine(ReactAndTurn());
            }
        }
        else
        {
            StartCoroutine(Wander());

        }


    }

    /// <summary>
    /// The ray length grows with the object's world scale. A scale of (1,1,1) has magnitude about
    /// 1.732, so checkGroundDistance 1 casts 1.732 units.
    /// </summary>
    private void GroundCheck()
    {
        Vector3 position = GroundChecker.position;
        float distanceToCheck = checkGroundDistance * transform.lossyScale.magnitude;
        Vector3 direction = -GroundChecker.up;

        bool hit = Physics.Raycast(position, direction, out RaycastHit hitInfo, distanceToCheck, groundLayer);

        // A miss stores a default hit, which gives walkingDirection a zero normal to project
        // against.
        FloorHit = hitInfo;
    }

    private bool IsGroundBelow()
    {
        Vector3 position = GroundChecker.position;
        float distanceToCheck = checkGroundDistance * transform.lossyScale.magnitude;
        Vector3 direction = -GroundChecker.up;

        bool hit = Physics.Raycast(position, direction, out RaycastHit hitInfo, distanceToCheck, groundLayer);
        // Casts the same ray as GroundCheck, but also records whether it hit.
        Grounded = hit;

        return hit;
    }

    private bool IsWallAhead()
    {
        Vector3 position = WallChecker.position;
        float distanceToCheck = checkWallDistance * transform.lossyScale.magnitude;
        Vector3 direction = WallChecker.forward;

        // Unlike the ground ray, this uses Unity's default raycast layers rather than groundLayer.
        bool hit = Physics.Raycast(position, direction, distanceToCheck);

        return hit;
    }

    /// <summary>
    /// Draws the ground ray in blue, the wall ray in red and a unit line along the walking
    /// direction in green, all scaled as in the real checks.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;


        Vector3 position = GroundChecker.position;
        float distanceToCheck = checkGroundDistance * transform.lossyScale.magnitude;
        Vector3 direction = -GroundChecker.up * distanceToCheck;

        Gizmos.DrawLine(position, position + direction);

        Gizmos.color = Color.red;


        Vector3 position2 = WallChecker.position;
        float distanceToCheck2 = checkWallDistance * transform.lossyScale.magnitude;
        Vector3 direction2 = WallChecker.forward * distanceToCheck2;

        Gizmos.DrawLine(position2, position2 + direction2);

        Gizmos.color = Color.green;

        Vector3 position3 = WallChecker.position;
        Vector3 direction3 = walkingDirection.normalized;

        Gizmos.DrawLine(position3, position3 + direction3);
    }
}
