/*
 * Moves the follower toward the target at up to velocity units per second. It then either faces
 * the target point or turns toward the target's rotation at up to angularVelocity degrees per
 * second.
 */
using UnityEngine;

namespace FollowScript
{
    [System.Serializable]
    public class VelocityMovementOperation : MovementOperation
    {
        public VelocityMovementOperation(GameObject gameObject) : base(gameObject) { }
        public override MovementOperation.Type MovementType => Type.Velocity;

        [Range(0.01f, 50)]
        [SerializeField]
        [Tooltip("Maximum Velocity to follow object")]
        float velocity = 1;
        [SerializeField]
        bool lookAtTargetPos = true;
        [Range(0, 360)]
        [SerializeField]
        public float angularVelocity = 15;

        public override void Update(Transform transformation)
        {
            // MoveTowards never overshoots. At velocity 1 and 60 fps it advances about 0.0167
            // units per frame and stops on the target.
            transform.position = Vector3.MoveTowards(transform.position, transformation.position, velocity * Time.deltaTime);

            if (lookAtTargetPos == true)
            {
                // The small forward nudge gives LookAt a point distinct from the target position,
                // so a follower standing on the target faces the target's forward.
                transform.LookAt(transformation.position + transformation.forward * .01f);
            }
            else
            {
                transform.rotation = Quaternion.RotateTowards(transform.rotation, transformation.rotation, angularVelocity * Time.deltaTime);
            }
        }
    }
}
