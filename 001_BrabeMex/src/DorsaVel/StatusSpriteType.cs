/*
 * Enumerates four status sprite states, numbered 0 to 3 in declaration order.
 */
using UnityEngine;

namespace DorsaVel
{
    public enum StatusSpriteType
    {
        Speaking,
        Thinking,
        Listening,
        Deaf,
    }
}
