// Stands in for UnityEngine.LayerMask (a bit mask of the 32 layers, and the layer name table).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        private int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        // The engine's built-in layers; the project's own layers (set in its project settings, not here) take the
        // free slots 3 and 6..31 in the order their names are first asked for.
        private static readonly Dictionary<string, int> Layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 },
        };

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (Layers)
            {
                if (Layers.TryGetValue(layerName, out int layer)) return layer;
                for (int i = 3; i < 32; i++)
                {
                    if (i == 4 || i == 5 || Layers.ContainsValue(i)) continue;
                    Layers[layerName] = i;
                    return i;
                }
                return -1;
            }
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            if (layerNames == null) return mask;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
