/*
 * Maps each StickDirection value to the matching unit vector on the X/Y plane and returns
 * Vector3.zero for any other value.
 */
using UnityEngine;

namespace CreatorSpace
{
    public static class StickDirectionExtension
    {
        public static Vector3 Get(this StickDirection direction)
        {
            return direction switch
            {
                StickDirection.UP => Vector3.up,
                StickDirection.DOWN => Vector3.down,
                StickDirection.LEFT => Vector3.left,
                StickDirection.RIGHT => Vector3.right,
                _ => Vector3.zero
            };
        }
    }
}
