// Stands in for UnityEngine.Light and ReflectionProbe: they keep their settings; nothing is lit.
namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3, Rectangle = 3, Disc = 4 }

    public class Light : Behaviour
    {
        [SerializeField] LightType m_Type = LightType.Point;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] float m_Intensity = 1f;
        [SerializeField] float m_Range = 10f;
        public LightType type { get { return m_Type; } set { m_Type = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public float intensity { get { return m_Intensity; } set { m_Intensity = value; } }
        public float range { get { return m_Range; } set { m_Range = value; } }
    }

    public class ReflectionProbe : Behaviour
    {
        /// <summary>
        /// Always returns 0 and renders nothing; in Unity this starts a render of the probe and
        /// returns an ID for checking when it has finished.
        /// </summary>
        public int RenderProbe() { return 0; }
    }
}
