/*
 * Abstract movement strategy whose Update moves the host toward a target transform each frame.
 * GetOperation maps each enum value to its concrete class, and GetFunctionType exposes the enum as
 * an int for validation.
 */
using System;
using UnityEngine;

namespace FollowScript
{

    [System.Serializable]
    public abstract class MovementOperation : MonoOperation
    {
        /// <summary>
        /// Values are compared as ints during validation, so renumbering them changes which saved
        /// operations count as matching.
        /// </summary>
        public enum Type
        {
            Lerp = 0,
            Velocity = 2
        }

        public abstract Type MovementType { get; }


        public abstract void Update(Transform targetTransformation);

        public MovementOperation(GameObject gameObject) : base(gameObject) { }

        public static MovementOperation GetOperation(Type type, GameObject gameObject)
        {
            switch (type)
            {
                case Type.Lerp:
                    return new LerpMovementOperation(gameObject);
                case Type.Velocity:
                    return new VelocityMovementOperation(gameObject);
                // Reached for an int cast to Type that has no case, such as 1.
                default:
                    throw new NotImplementedException($"GetCalculator case {type.ToString()} not defined");
            }
        }

        public override int GetFunctionType()
        {
            return (int)MovementType;
        }
    }


}
