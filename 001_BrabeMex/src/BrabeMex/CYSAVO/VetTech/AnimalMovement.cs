using UnityEngine;
using UnityEngine.AI;

namespace BrabeMex.CYSAVO.VetTech
{
    /// <summary>
    /// Walks the animal with its NavMeshAgent. While moving it goes to the player (when following)
    /// or else to its destination, stopping stopDistance short; sitting or no target keeps it in
    /// place. Asked to look at the player, it turns to face the player's head (the main camera)
    /// whenever it is not walking. The animator's "speed" follows the agent's speed.
    /// </summary>
    public class AnimalMovement : MonoBehaviour
    {
        [SerializeField] private NavMeshAgent agent;
        [SerializeField] private Animator animator;
        [SerializeField] private float stopDistance = 1f;
        [SerializeField] private float turnSpeed = 180f;

        private float walkSpeed;
        private Transform destination;
        private bool moving, following, sitting, lookAtPlayer;

        private void Awake()
        {
            if (agent == null) agent = GetComponentInParent<NavMeshAgent>();
            if (animator == null) animator = GetComponentInParent<Animator>();
            if (agent != null) walkSpeed = agent.speed;
        }

        public void SetDestination(Transform target)
        {
            destination = target;
        }

        public void SetNoDestination()
        {
            destination = null;
            if (!following) Stop();
        }

        public void SetMoving(bool value)
        {
            moving = value;
            // Animal zeroes the agent's speed when it sits; moving again walks at the agent's own speed.
            if (moving && agent != null) agent.speed = walkSpeed;
            if (!moving) Stop();
        }

        public void SetFollowing(bool value)
        {
            following = value;
        }

        public void SetSitting(bool value)
        {
            sitting = value;
            if (sitting) Stop();
        }

        public void LookAtPlayer()
        {
            lookAtPlayer = true;
        }

        private void Update()
        {
            if (agent == null) return;
            Transform body = agent.transform;

            Transform player = Camera.main != null ? Camera.main.transform : null;
            Transform target = following ? player : destination;
            bool walking = false;

            if (moving && !sitting && target != null)
            {
                Vector3 toTarget = target.position - body.position;
                toTarget.y = 0f;
                if (toTarget.magnitude > stopDistance)
                {
                    agent.SetDestination(target.position - toTarget.normalized * stopDistance);
                    walking = true;
                }
                else
                {
                    Stop();
                }
            }

            if (!walking && lookAtPlayer && player != null)
            {
                Vector3 toPlayer = player.position - body.position;
                toPlayer.y = 0f;
                if (toPlayer.sqrMagnitude > 1e-6f)
                {
                    body.rotation = Quaternion.RotateTowards(body.rotation, Quaternion.LookRotation(toPlayer), turnSpeed * Time.deltaTime);
                }
            }

            if (animator != null) animator.SetFloat("speed", agent.velocity.magnitude);
        }

        private void Stop()
        {
            if (agent != null && agent.isOnNavMesh) agent.ResetPath();
        }
    }
}
