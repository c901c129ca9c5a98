// Stands in for Unity.Mathematics.quaternion (the Mathematics package): identity, and its conversion to UnityEngine.Quaternion.
namespace Unity.Mathematics
{
    public struct quaternion
    {
        private float x, y, z, w;

        public static readonly quaternion identity = new quaternion { w = 1f };

        public static implicit operator UnityEngine.Quaternion(quaternion q) { return new UnityEngine.Quaternion(q.x, q.y, q.z, q.w); }
    }
}
