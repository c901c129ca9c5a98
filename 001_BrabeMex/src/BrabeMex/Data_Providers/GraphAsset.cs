/*
 * A ScriptableObject holding an AnimationCurve. It serializes to its two-byte index in
 * GraphRegistry.Graphs and deserializes by looking that index up again.
 */
using System;
using UnityEngine;

namespace BrabeMex.Data_Providers
{
    [CreateAssetMenu(fileName = "newGraph", menuName = "Experiments/Graph")]
    public class GraphAsset : ScriptableObject
    {
        private short _index;

        public AnimationCurve curve;

        public Keyframe GetFirst() => curve[0];

        public Keyframe GetLast() => curve[curve.length - 1];

        public void Register(short i) => _index = i;

        /// <summary>
        /// Returns null for data shorter than two bytes, before the registry is set, or for an
        /// index outside it; bytes after the first two are ignored.
        /// </summary>
        public static object Deserialize(byte[] data)
        {
            if (data == null || data.Length < sizeof(short))
                return null;
            short i = BitConverter.ToInt16(data, 0);
            var graphs = GraphRegistry.Graphs;
            if (graphs == null || i < 0 || i >= graphs.Length)
                return null;
            return graphs[i];
        }

        public static byte[] Serialize(object data) => BitConverter.GetBytes(((GraphAsset)data)._index);
    }
}
