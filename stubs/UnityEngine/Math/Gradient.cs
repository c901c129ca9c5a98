// Stands in for UnityEngine.Gradient, UnityEngine.GradientColorKey and UnityEngine.GradientAlphaKey (colour ramps).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    // Blends linearly between neighbouring keys; colour and alpha are keyed apart, as in the engine. A new
    // gradient is white and opaque from end to end.
    [Serializable]
    public class Gradient
    {
        /// <summary>
        /// These arrays are private with no [SerializeField], so this program's JsonUtility writes
        /// a gradient as an empty object, unlike the engine, which writes its keys. There is also
        /// no mode setting, so the engine's fixed, unblended mode cannot be chosen.
        /// </summary>
        private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])m_ColorKeys.Clone();
            set
            {
                m_ColorKeys = value == null ? new GradientColorKey[0] : (GradientColorKey[])value.Clone();
                Array.Sort(m_ColorKeys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])m_AlphaKeys.Clone();
            set
            {
                m_AlphaKeys = value == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])value.Clone();
                Array.Sort(m_AlphaKeys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            int n = m_ColorKeys.Length;
            if (n > 0)
            {
                int i = 0;
                while (i < n - 1 && m_ColorKeys[i + 1].time < time) i++;
                GradientColorKey k0 = m_ColorKeys[i], k1 = m_ColorKeys[Math.Min(i + 1, n - 1)];
                c = Color.Lerp(k0.color, k1.color, Fraction(k0.time, k1.time, time));
            }
            float alpha = 1f;
            int m = m_AlphaKeys.Length;
            if (m > 0)
            {
                int i = 0;
                while (i < m - 1 && m_AlphaKeys[i + 1].time < time) i++;
                GradientAlphaKey k0 = m_AlphaKeys[i], k1 = m_AlphaKeys[Math.Min(i + 1, m - 1)];
                alpha = Mathf.Lerp(k0.alpha, k1.alpha, Fraction(k0.time, k1.time, time));
            }
            c.a = alpha;
            return c;
        }

        private static float Fraction(float t0, float t1, float time) => t1 > t0 ? Mathf.Clamp01((time - t0) / (t1 - t0)) : time > t0 ? 1f : 0f;
    }
}
