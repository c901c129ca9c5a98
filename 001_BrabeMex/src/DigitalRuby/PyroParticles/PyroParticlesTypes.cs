/*
 * Collision delegates for fire projectiles and meteor swarms, a generic collision handler
 * contract, and serializable minimum-maximum ranges for floats and integers.
 */
using System;
using UnityEngine;

namespace DigitalRuby.PyroParticles
{
    public delegate void FireProjectileCollisionDelegate(FireProjectileScript script, Vector3 pos);

    public delegate void MeteorSwarmCollisionDelegate(MeteorSwarmScript script, GameObject meteor);

    public interface ICollisionHandler
    {
        void HandleCollision(GameObject obj, Collision c);
    }

    [Serializable]
    public struct RangeOfFloats
    {
        public float Minimum;
        public float Maximum;
    }

    [Serializable]
    public struct RangeOfIntegers
    {
        public int Minimum;
        public int Maximum;
    }
}
