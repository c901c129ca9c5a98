using System.Collections.Generic;
using UnityEngine;

namespace Utilities.Plotting
{
    /// <summary>
    /// A colour gradient of any number of keys (times 0..1, kept in order), blended linearly or in
    /// steps, that can be drawn into a texture one pixel high.
    /// </summary>
    public class CustomGradient
    {
        public enum BlendMode { Linear, Discrete }

        public BlendMode blendMode;

        private readonly List<(Color colour, float time)> keys = new List<(Color colour, float time)>();

        /// <summary>
        /// Adds a key at its place in time order and returns its index.
        /// </summary>
        public int AddKey(Color colour, float time)
        {
            int index = 0;
            while (index < keys.Count && keys[index].time <= time) { index++; }
            keys.Insert(index, (colour, time));
            return index;
        }

        private Color Evaluate(float time)
        {
            if (keys.Count == 0) { return Color.white; }
            if (time <= keys[0].time) { return keys[0].colour; }
            for (int i = 1; i < keys.Count; i++)
            {
                if (time > keys[i].time) { continue; }
                if (blendMode == BlendMode.Discrete) { return keys[i].colour; }
                float span = keys[i].time - keys[i - 1].time;
                float t = span > 0f ? (time - keys[i - 1].time) / span : 1f;
                return Color.Lerp(keys[i - 1].colour, keys[i].colour, t);
            }
            return keys[keys.Count - 1].colour;
        }

        public Texture2D GetTexture(int width)
        {
            var texture = new Texture2D(width, 1);
            var colours = new Color[width];
            for (int i = 0; i < width; i++)
            {
                colours[i] = Evaluate(width > 1 ? (float)i / (width - 1) : 0f);
            }
            texture.SetPixels(colours);
            texture.Apply();
            return texture;
        }
    }
}
