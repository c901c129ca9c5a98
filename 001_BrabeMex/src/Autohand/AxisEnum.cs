/*
 * Six named directions: three positive axes, then their opposites, each opposite three places
 * after its axis.
 */
using UnityEngine;

namespace Autohand
{
    public enum AxisEnum
    {
        right, up, forward,
        left, down, back
    }
}
