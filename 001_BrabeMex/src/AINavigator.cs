/*
 * Moves a NavMeshAgent toward a destination transform, slows it as it nears, and reports arrival
 * through onArrived. The destination is held as the Target of destinationFollow, and a Target
 * equal to this object's own transform means there is no destination. SetDestination and
 * SetNoDestination change that Target and the agent's destination. FixedUpdate then either runs
 * FollowTarget or, once the Target points back at this object, stops the agent and enables the
 * obstacle. Each fixed step also sends the agent's speed, divided by maxSpeed, to the animator's
 * MoveSpeed and to onMove.
 */
using CW.Common;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.AI;
using Autohand;

public class AINavigator : MonoBehaviour
{
    [SerializeField] Animator animator = null;
    [SerializeField] CwFollow destinationFollow = null;
    public bool hasDestination = false;
    public UnityEvent<Transform> onArrived;
    public UnityEvent<float> onMove;
    
    public UnityEvent<float> onDirectionChange;

    [SerializeField] private float maxSpeed = 2f;
    [SerializeField] private float minimumDistanceForMaxSpeed = 5f;
    [SerializeField] private float arrivedDistance = .5f;
    /// <summary>
    /// Fraction of the gap between the current speed and the desired speed that is closed each
    /// step; 1 jumps straight to the desired speed.
    /// </summary>
    [Range(0,1)][SerializeField] private float brakeLerp = .85f;

    NavMeshAgent agent = null;
    NavMeshObstacle obstacle = null;
    NavMeshAgentWander wander = null;
    public NavMeshAgentWander Wander { get => wander; }

    Vector3 lastPosition = Vector3.one;
    float currentSpeed;

    void Awake()
    {
        agent = GetComponent<NavMeshAgent>();
        if(destinationFollow != null)
        {
            destinationFollow.Target = transform;
        }
        lastPosition = transform.position;
        obstacle = GetComponent<NavMeshObstacle>();
        wander = GetComponent<NavMeshAgentWander>();
        onArrived.AddListener(OnArrived);
    }

    private void OnArrived(Transform target)
    {
        Debug.Log("OnArrived");
    }

    void Start()
    {
        if (animator == null)
        {
            animator = GetComponentInChildren<Animator>();
        }
    }
    /// <summary>
    /// Set by SetDestination and SetNoDestination so that the next FollowTarget skips its arrival
    /// and speed checks once; FollowTarget then clears it.
    /// </summary>
    bool frameSkip;
    void FixedUpdate()
    {
        if (hasDestination)
        {
            // A Target pointing back at this object's own transform is the no-destination state.
            if(destinationFollow.Target != transform)
            {
                FollowTarget();
                if(obstacle != null)
                    obstacle.enabled = false;
            }
            else
            {
                agent.speed = 0;
                if (obstacle != null)
                    obstacle.enabled = true;
                SetNoDestination();
            }
        }
        

        // Example: a velocity magnitude of 1 with maxSpeed 2 gives 0.5 for both MoveSpeed and
        // onMove.
        currentSpeed = agent.velocity.magnitude;
        lastPosition = transform.position;

        if (animator != null)
        {
            animator.SetFloat("MoveSpeed", currentSpeed / maxSpeed);
            
        }

        onMove?.Invoke(currentSpeed / maxSpeed);
    }

    public void FollowTarget()
    {
        // Distance is measured on the XZ plane only, so a height difference never delays arrival.
        // It uses the Target's current position, while the agent's destination was set once in
        // SetDestination.
        float dist = Vector3.Distance(new Vector3(transform.position.x,0, transform.position.z), 
            new Vector3(destinationFollow.Target.position.x,0, destinationFollow.Target.position.z));
        if (!frameSkip)
        {
            // With arrivedDistance .5, a gap of 0.4 counts as arrived and clears the destination.
            if (dist <= arrivedDistance)
            {
                agent.speed = 0;
                onArrived?.Invoke(destinationFollow.Target);
                Debug.Log("navigator arrived");
                SetNoDestination();
            }

            else
            {
                // Example: with maxSpeed 2, minimumDistanceForMaxSpeed 5 and dist 2.5, the desired
                // speed is 1. From a speed of 2 with brakeLerp .85, the new speed is 2 + (1 - 2) *
                // .85 = 1.15. At 5 or more units, the desired speed is capped at 2.
                agent.speed = Mathf.Lerp(agent.speed, Mathf.Clamp(maxSpeed * (dist / minimumDistanceForMaxSpeed), 0, maxSpeed), brakeLerp);
                
            }
        }
        frameSkip = false;
    }

    public void SetDestination(Transform newDestination)
    {
        destinationFollow.Target = newDestination.transform;
        frameSkip = true;
        hasDestination = true;
        // The agent gets the Target's position at this moment; later moves of the Target do not
        // change agent.destination here.
        agent.destination = destinationFollow.Target.position;
    }

    public void SetNoDestination()
    {
        destinationFollow.Target = transform;
        frameSkip = true;
        hasDestination = false;
        // Pointing the agent at its own position halts its path following.
        agent.destination = destinationFollow.Target.position;
    }

    public void LookAtPlayer()
    {
        // Only the Target changes here; hasDestination and the agent's destination keep their
        // values.
        destinationFollow.Target = AutoHandPlayer.Instance.headCamera.transform;
    }



}
