// Stands in for UnityEngine.Sprite: a rectangle of a texture with a pivot, its size in world units from pixelsPerUnit.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        Texture2D m_Texture;
        Rect m_Rect;
        Vector2 m_Pivot;
        float m_PixelsPerUnit;

        Sprite() { }

        // pivot is given relative to the rectangle (0..1), as the engine takes it.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            if (texture == null) return null;
            return new Sprite { m_Texture = texture, m_Rect = rect, m_Pivot = pivot, m_PixelsPerUnit = pixelsPerUnit };
        }

        public Texture2D texture { get { return m_Texture; } }
        public Rect rect { get { return m_Rect; } }
        public Rect textureRect { get { return m_Rect; } }
        public Vector2 pivot { get { return new Vector2(m_Pivot.x * m_Rect.width, m_Pivot.y * m_Rect.height); } }
        public float pixelsPerUnit { get { return m_PixelsPerUnit; } }
        public Bounds bounds
        {
            get
            {
                Vector2 size = new Vector2(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit);
                Vector2 center = new Vector2((0.5f - m_Pivot.x) * size.x, (0.5f - m_Pivot.y) * size.y);
                return new Bounds(center, size);
            }
        }
    }
}
