/*
 * Abstract strategy that turns the leader's transform into the point the follower should head for.
 * Init creates a new scene GameObject as targetTransformation. Subclasses overwrite it and return
 * it from Update, so the same Transform instance is handed back every frame. GetOperation maps the
 * Type enum to a concrete class.
 */
using System;
using UnityEngine;

namespace FollowScript
{


    [System.Serializable]
    public abstract class PositionOperation : MonoOperation
    {
        public enum Type
        {
            FollowTheLeader = 0, Snake = 1
        }

        [SerializeField, HideInInspector]
        protected Transform targetTransformation;

        public PositionOperation(GameObject gameObject) : base(gameObject) { }

        public abstract Type PositionType { get; }

        public abstract Transform Update(Transform transform);

        public override bool Init()
        {
            // When Init has already run, this returns early and no second target object is
            // created.
            if (base.Init() == false)
                return false;
            // Update writes into this object, so Init must run before the first Update.
            targetTransformation = new GameObject("TargetPosition").transform;

            return true;
        }

        public override int GetFunctionType()
        {
            return (int)PositionType;
        }

        public static PositionOperation GetOperation(Type type, GameObject gameObject)
        {
            switch (type)
            {
                case Type.FollowTheLeader:
                    return new FollowTheLeaderPositionOperation(gameObject);
                case Type.Snake:
                    return new SnakePathPositionOperation(gameObject);
                default:
                    throw new NotImplementedException($"GetCalculator case {type.ToString()} not defined");
            }
        }
    }
}
