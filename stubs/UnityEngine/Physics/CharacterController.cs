// Stands in for UnityEngine.CharacterController: Move moves the transform, as there is nothing to collide with.
using System;

namespace UnityEngine
{
    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class CharacterController : Collider
    {
        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled || !gameObject.activeInHierarchy) return CollisionFlags.None;
            transform.position += motion;
            return CollisionFlags.None;
        }
    }
}
