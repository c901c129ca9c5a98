/*
 * Moves a given Transform to a target position when VXRL_TeleportObject is called. One component
 * keeps a Vector3 that UnityEvents can change one axis at a time. The other reads a destination
 * Transform at the moment of the call. Both use the same movement rule, and both do nothing
 * outside play mode or when the subject, or the destination Transform, is null.
 */
using UnityEngine;

namespace BrabeMex.CreatorToolkit
{
    /// <summary>
    /// TeleportObject systems which move objects to a position.
    /// This system moves an object to a static specific coordinate and is intended to
    /// be controlled with UnityEvents that alter the coordinate to teleport to.
    /// </summary>
    [DisallowMultipleComponent]
    public class VXRL_CTK_TeleportObjectToCoordinate : CreatorToolkitBehaviour
    {
        [SerializeField]
        private Vector3 destination;

        public override int InitializationOrder => 300;

        protected override void OnInitializeToolkit()
        {
        }

        /// <summary>
        /// Each setter changes one axis and keeps the others: setting X to 5 on (1, 2, 3) gives (5,
        /// 2, 3).
        /// </summary>
        public void VXRL_SetDestinationX(float x)
        {
            destination.x = x;
        }

        public void VXRL_SetDestinationY(float y)
        {
            destination.y = y;
        }

        public void VXRL_SetDestinationZ(float z)
        {
            destination.z = z;
        }

        public void VXRL_TeleportObject(Transform subject)
        {
            if (!Application.isPlaying || subject == null)
            {
                return;
            }

            Move(subject, destination);
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor, so the destination
        /// starts at this object's own position.
        /// </summary>
        private void Reset()
        {
            destination = transform.position;
        }

        private static void Move(Transform subject, Vector3 position)
        {
            // A rigidbody has its velocity cleared and is moved through the body.
            if (subject.TryGetComponent(out Rigidbody body))
            {
                body.linearVelocity = Vector3.zero;
                body.angularVelocity = Vector3.zero;
                // Setting Rigidbody.position moves the body directly, and the transform follows at
                // the next physics update. Rotation is left unchanged.
                body.position = position;
            }
            else
            {
                // Only a Rigidbody on the subject itself is checked; a body on a parent is not.
                subject.position = position;
            }
        }
    }

    /// <summary>
    /// TeleportObject systems which move objects to a position.
    ///
    /// This system moves an object to the position of a GameObject Transform and is intended to
    /// be controlled with UnityEvents that change the destination. Nothing moves until a destination
    /// transform is assigned.
    /// </summary>
    [DisallowMultipleComponent]
    public class VXRL_CTK_TeleportObjectToTransform : CreatorToolkitBehaviour
    {
        [SerializeField]
        private Transform destination;

        public override int InitializationOrder => 300;

        protected override void OnInitializeToolkit()
        {
        }

        public void VXRL_SetDestination(Transform target)
        {
            destination = target;
        }

        public void VXRL_TeleportObject(Transform subject)
        {
            if (!Application.isPlaying || subject == null || destination == null)
            {
                return;
            }

            // The destination's position is read at call time, so moving the target later affects
            // only later teleports.
            Move(subject, destination.position);
        }

        // Same movement as the coordinate teleport.
        private static void Move(Transform subject, Vector3 position)
        {
            if (subject.TryGetComponent(out Rigidbody body))
            {
                body.linearVelocity = Vector3.zero;
                body.angularVelocity = Vector3.zero;
                body.position = position;
            }
            else
            {
                subject.position = position;
            }
        }
    }
}
