/*
 * Moves an agent over a NavMesh toward a destination transform and feeds its speed to the
 * animator. Initialize creates a separate 'Destination Follow' object whose Target holds the
 * destination; the agent's own transform there means no destination. SetDestination and
 * SetNoDestination switch that target. On each FixedUpdate with a destination, FollowTarget eases
 * speed by the remaining distance and raises onArrived when close enough. Every step also writes
 * velocity divided by maxSpeed to 'MoveSpeed' and to onMove.
 */
using CW.Common;
using NaughtyAttributes;
using System;
using System.Runtime.CompilerServices;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine;
using DorsaVel;
using TMPro;

namespace BRATAREL
{
    public class AgentNavigator : AgentBehavior
    {
        [SerializeField]
        Animator animator;
        [SerializeField]
        CwFollow destinationFollow;

        [SerializeField] private float maxSpeed = 2f;
        [SerializeField] private float minimumDistanceForMaxSpeed = 5;
        [SerializeField] private float arrivedDistance = 0.5f;
        /// <summary>
        /// Blend factor per FixedUpdate toward the distance-based speed: 1 jumps straight to it,
        /// and 0 never changes the speed.
        /// </summary>
        [SerializeField, Range(0, 1f)] private float brakeLerp = 0.85f;

        public bool hasDestination;
        // Event handlers
        public UnityEvent<Transform> onArrived;
        public UnityEvent<float> onMove;
        // Private state
        Vector3 lastPosition = Vector3.one;
        NavMeshAgent agent;
        NavMeshObstacle obstacle;

        float currentSpeed;
        bool frameSkip;
        public override void Initialize(Agent agent)
        {
            animator = agent.GetAnimator;
            base.Initialize(agent);
            var follow = new GameObject("Destination Follow").transform;
            destinationFollow = follow.gameObject.AddComponent<CwFollow>();
            destinationFollow.Target = transform; // Initial target
            destinationFollow.enabled = false;
            destinationFollow.transform.localPosition = Vector3.zero;
            destinationFollow.transform.localRotation = Quaternion.identity;
        }

        void Awake()
        {
            agent = GetComponent<NavMeshAgent>();
            destinationFollow.Target = transform; // Initial target
            lastPosition = transform.position;
            obstacle = GetComponent<NavMeshObstacle>();
        }

        void FixedUpdate()
        {
            if (hasDestination)
            {
                // A Target equal to this transform means no destination, so the agent stops,
                // re-enables its obstacle and clears the flag.
                if (destinationFollow.Target != transform)
                {
                    FollowTarget();
                    if (obstacle != null)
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


            // Update animation parameters
            // Calculate speed as units per second
            currentSpeed = agent.velocity.magnitude;
            lastPosition = transform.position;

            // Update animator
            animator.SetFloat("MoveSpeed", currentSpeed / maxSpeed);
            onMove?.Invoke(currentSpeed / maxSpeed);
        }
        public void FollowTarget()
        {
            // Height is ignored by zeroing y on both points, so a destination above or below the
            // agent counts as reached on the ground plane.
            float distance = Vector3.Distance(new Vector3(transform.position.x, 0, transform.position.z), new Vector3(destinationFollow.Target.position.x, 0, destinationFollow.Target.position.z));
            // A destination change sets frameSkip, so the first call afterwards only clears it;
            // arrival and speed are first evaluated on the next FixedUpdate.
            if (!frameSkip)
            {
                if (distance <= arrivedDistance)
                {
                    agent.speed = 0;
                    onArrived?.Invoke(destinationFollow.Target);
                    Debug.Log("navigator arrived");
                    SetNoDestination();
                }
                else
                {
                    // Example with the defaults: at 2.5 units the target speed is 2 * 0.5 = 1, and
                    // one step up from 0 gives 0.85. At 5 units or more the target is capped at 2.
                    agent.speed = Mathf.Lerp(agent.speed, Mathf.Clamp(maxSpeed * (distance / minimumDistanceForMaxSpeed), 0, maxSpeed), brakeLerp);
                }
            }

            frameSkip = false;
        }

        public void SetDestination(Transform newDestination)
        {
            destinationFollow.Target = newDestination.transform;
            frameSkip = true;
            hasDestination = true;
            // The path uses the destination's position at this moment; later movement of the
            // target is not passed to agent.destination here.
            agent.destination = destinationFollow.Target.position;
        }
        public void SetNoDestination()
        {
            destinationFollow.Target = transform;
            frameSkip = true;
            hasDestination = false;
            if (agent != null && agent.isOnNavMesh)
            {
                agent.ResetPath();
            }
        }
        public void LookAtPlayer()
        {

        }
    }
}
