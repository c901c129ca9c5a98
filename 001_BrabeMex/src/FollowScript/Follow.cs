/*
 * Moves this follower every frame using two interchangeable strategies. The position operation
 * turns the leader's transform into a target transform, and the movement operation then moves this
 * object toward that target. Both are serialized by reference, so the inspector keeps the concrete
 * subclass. OnValidate rebuilds either one when its stored kind no longer matches the enum chosen
 * in the inspector. Awake must call Init on both before the first Update, because position
 * operations create their target object in Init.
 */
using UnityEngine;

namespace FollowScript
{
    public class Follow : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("Controls the method by which the follower moves")]
        MovementOperation.Type movementType = MovementOperation.Type.Velocity;
        [SerializeField]
        [Tooltip("Transform of the leader To follow")]
        Transform leader;
        [SerializeField]
        [Tooltip("Controls the method by which the follower gets the position to move to")]
        PositionOperation.Type positionType;
        public Transform Leader { get { return leader; } }
        [SerializeReference]
        PositionOperation positionOperation;
        [SerializeReference]
        MovementOperation movementOperation;

        private void OnValidate()
        {
            // A null operation also fails validation, so a freshly added component gets both
            // strategies built here.
            if (MonoOperation.Validate(movementOperation, (int)movementType) == false)
            {
                movementOperation = MovementOperation.GetOperation(movementType, gameObject);
            }


            if (MonoOperation.Validate(positionOperation, (int)positionType) == false)
            {
                positionOperation = PositionOperation.GetOperation(positionType, gameObject);
            }
        }

        void Awake()
        {
            movementOperation.Init();
            positionOperation.Init();
        }


        private void Update()
        {
            // The returned transform is the position operation's own target object, reused every
            // frame.
            Transform pathfindTransform = positionOperation.Update(Leader);
            movementOperation.Update(pathfindTransform);
        }
    }
}
