// Stands in for ParticleSystem.MinMaxCurve and MinMaxGradient: a constant or two constants, and a colour.
using System;

namespace UnityEngine
{
    public partial class ParticleSystem
    {
        [Serializable]
        public struct MinMaxCurve
        {
            /// <summary>
            /// Only the two constants are kept, with no mode or curves as in Unity's MinMaxCurve,
            /// so a curve-based value cannot be held.
            /// </summary>
            [SerializeField] float m_ConstantMin, m_ConstantMax;

            public MinMaxCurve(float constant) { m_ConstantMin = constant; m_ConstantMax = constant; }
            public MinMaxCurve(float min, float max) { m_ConstantMin = min; m_ConstantMax = max; }

            public float constant { get { return m_ConstantMax; } set { m_ConstantMin = value; m_ConstantMax = value; } }
            public float constantMin { get { return m_ConstantMin; } set { m_ConstantMin = value; } }
            public float constantMax { get { return m_ConstantMax; } set { m_ConstantMax = value; } }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            [SerializeField] Color m_Color;

            public MinMaxGradient(Color color) { m_Color = color; }
            public Color color { get { return m_Color; } set { m_Color = value; } }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }
    }
}
