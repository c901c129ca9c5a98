// Stands in for UnityEngine.LineRenderer and TrailRenderer: they keep their points, widths and colours; nothing is drawn.
using System;

namespace UnityEngine
{
    public enum LineTextureMode { Stretch, Tile, DistributePerSegment, RepeatPerSegment, Static }
    public enum LineAlignment { View, TransformZ }
    public enum SpriteMaskInteraction { None, VisibleInsideMask, VisibleOutsideMask }

    public class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_Positions = new Vector3[0];
        [SerializeField] bool m_UseWorldSpace = true;
        [SerializeField] bool m_Loop;
        [SerializeField] AnimationCurve m_WidthCurve = new AnimationCurve(new Keyframe(0f, 1f));
        [SerializeField] float m_WidthMultiplier = 1f;
        [SerializeField] Gradient m_ColorGradient = new Gradient();
        [SerializeField] LineTextureMode m_TextureMode;
        [SerializeField] LineAlignment m_Alignment;
        [SerializeField] int m_NumCapVertices, m_NumCornerVertices;
        [SerializeField] Vector2 m_TextureScale = Vector2.one;
        [SerializeField] float m_ShadowBias = 0.5f;
        [SerializeField] SpriteMaskInteraction m_MaskInteraction;
        [SerializeField] bool m_GenerateLightingData;
        [SerializeField] bool m_ApplyActiveColorSpace = true;

        public int positionCount { get { return m_Positions.Length; } set { Array.Resize(ref m_Positions, Math.Max(0, value)); } }
        public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
        public Vector3 GetPosition(int index) { return m_Positions[index]; }
        public void SetPositions(Vector3[] positions) { Array.Copy(positions, m_Positions, Math.Min(positions.Length, m_Positions.Length)); }
        public int GetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, m_Positions.Length);
            Array.Copy(m_Positions, positions, n);
            return n;
        }
        public bool useWorldSpace { get { return m_UseWorldSpace; } set { m_UseWorldSpace = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public LineTextureMode textureMode { get { return m_TextureMode; } set { m_TextureMode = value; } }
        public LineAlignment alignment { get { return m_Alignment; } set { m_Alignment = value; } }
        public int numCapVertices { get { return m_NumCapVertices; } set { m_NumCapVertices = value; } }
        public int numCornerVertices { get { return m_NumCornerVertices; } set { m_NumCornerVertices = value; } }
        public Vector2 textureScale { get { return m_TextureScale; } set { m_TextureScale = value; } }
        public float shadowBias { get { return m_ShadowBias; } set { m_ShadowBias = value; } }
        public SpriteMaskInteraction maskInteraction { get { return m_MaskInteraction; } set { m_MaskInteraction = value; } }
        public bool generateLightingData { get { return m_GenerateLightingData; } set { m_GenerateLightingData = value; } }
        public bool applyActiveColorSpace { get { return m_ApplyActiveColorSpace; } set { m_ApplyActiveColorSpace = value; } }
        // Curves and gradients are handed out and taken in as copies, as the engine does.
        public AnimationCurve widthCurve { get { return new AnimationCurve(m_WidthCurve.keys); } set { m_WidthCurve = value != null ? new AnimationCurve(value.keys) : new AnimationCurve(new Keyframe(0f, 1f)); } }
        public float widthMultiplier { get { return m_WidthMultiplier; } set { m_WidthMultiplier = value; } }
        public float startWidth { get { return m_WidthCurve.Evaluate(0f); } set { SetWidths(value, endWidth); } }
        public float endWidth { get { return m_WidthCurve.Evaluate(1f); } set { SetWidths(startWidth, value); } }
        void SetWidths(float start, float end) { m_WidthCurve = new AnimationCurve(new Keyframe(0f, start), new Keyframe(1f, end)); }
        public Gradient colorGradient { get { return Copy(m_ColorGradient); } set { m_ColorGradient = value != null ? Copy(value) : new Gradient(); } }
        static Gradient Copy(Gradient g) { return new Gradient { colorKeys = g.colorKeys, alphaKeys = g.alphaKeys }; }
        public Color startColor { get { return m_ColorGradient.Evaluate(0f); } set { SetColors(value, endColor); } }
        public Color endColor { get { return m_ColorGradient.Evaluate(1f); } set { SetColors(startColor, value); } }
        void SetColors(Color start, Color end)
        {
            var g = new Gradient();
            g.colorKeys = new[] { new GradientColorKey(start, 0f), new GradientColorKey(end, 1f) };
            g.alphaKeys = new[] { new GradientAlphaKey(start.a, 0f), new GradientAlphaKey(end.a, 1f) };
            m_ColorGradient = g;
        }

        // Nothing is drawn, so there is no line geometry to bake.
        public void BakeMesh(Mesh mesh, bool useTransform = false) { mesh.Clear(); }

        /// <summary>
        /// Encloses only the points and ignores the line's width; in Unity the bounds cover the
        /// width of the generated line as well.
        /// </summary>
        public override Bounds bounds
        {
            get
            {
                if (m_Positions.Length == 0) return base.bounds;
                Func<Vector3, Vector3> world = p => m_UseWorldSpace ? p : transform.TransformPoint(p);
                var b = new Bounds(world(m_Positions[0]), Vector3.zero);
                foreach (var p in m_Positions) b.Encapsulate(world(p));
                return b;
            }
        }
    }

    public class TrailRenderer : Renderer
    {
        [SerializeField] float m_Time = 5f;
        [SerializeField] bool m_Emitting = true;
        [SerializeField] float m_WidthMultiplier = 1f;

        public float time { get { return m_Time; } set { m_Time = value; } }
        public bool emitting { get { return m_Emitting; } set { m_Emitting = value; } }
        public float widthMultiplier { get { return m_WidthMultiplier; } set { m_WidthMultiplier = value; } }
        /// <summary>
        /// Does nothing, because this stub keeps no trail points; in Unity this removes every point
        /// the trail has laid down.
        /// </summary>
        public void Clear() { }
    }
}
