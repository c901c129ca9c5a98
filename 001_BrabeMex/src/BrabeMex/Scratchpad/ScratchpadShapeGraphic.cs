/*
 * Builds the UI mesh for a rectangle, ellipse or triangle that fills the graphic's pixel-adjusted
 * rect. Each rebuild clears the mesh, adds the fill, then adds the outline afterwards so it lies
 * over the fill. Both dispatch switches treat any kind other than Ellipse or Triangle as a
 * rectangle. Rectangle and ellipse outlines are inset within the rect, while triangle outlines are
 * centred on the edges.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrabeMex.Scratchpad
{
    /// <summary>
    /// Simple UI shape renderer. Builds the filled rectangle, ellipse, or triangle
    /// mesh for the element rect, with an optional outline.
    /// </summary>
    public class ScratchpadShapeGraphic : MaskableGraphic
    {
        public ScratchpadShapeKind Kind;
        public Color FillColor = Color.white;
        public Color StrokeColor = Color.black;
        public float StrokeWidth = 4f;

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect rect = GetPixelAdjustedRect();
            float stroke = Mathf.Max(0f, StrokeWidth);
            // The outline is skipped for widths of 0.5 or less (for example 0.4) or for colours
            // with alpha of 0.01 or less.
            bool hasStroke = stroke > 0.5f && StrokeColor.a > 0.01f;

            AddFilled(vh, rect, FillColor);
            if (hasStroke)
            {
                AddStroke(vh, rect, stroke, StrokeColor);
            }
        }

        private void AddFilled(VertexHelper vh, Rect rect, Color color)
        {
            switch (Kind)
            {
                case ScratchpadShapeKind.Ellipse:
                    AddEllipse(vh, rect, color);
                    break;
                case ScratchpadShapeKind.Triangle:
                    AddTriangle(vh, rect, color);
                    break;
                default:
                    AddRect(vh, rect, color);
                    break;
            }
        }

        private void AddStroke(VertexHelper vh, Rect rect, float stroke, Color color)
        {
            switch (Kind)
            {
                case ScratchpadShapeKind.Ellipse:
                    AddEllipseRing(vh, rect, stroke, color);
                    break;
                case ScratchpadShapeKind.Triangle:
                    AddTriangleStroke(vh, rect, stroke, color);
                    break;
                default:
                    AddRectStroke(vh, rect, stroke, color);
                    break;
            }
        }

        /// <summary>
        /// Four corners are added in the order bottom-left, top-left, top-right, bottom-right, then
        /// split into two triangles along the bottom-left to top-right diagonal. Indices are offset
        /// by the current vertex count so that several shapes can share one mesh.
        /// </summary>
        private static void AddRect(VertexHelper vh, Rect rect, Color color)
        {
            int start = vh.currentVertCount;
            vh.AddVert(new Vector3(rect.xMin, rect.yMin), color, Vector2.zero);
            vh.AddVert(new Vector3(rect.xMin, rect.yMax), color, Vector2.zero);
            vh.AddVert(new Vector3(rect.xMax, rect.yMax), color, Vector2.zero);
            vh.AddVert(new Vector3(rect.xMax, rect.yMin), color, Vector2.zero);
            vh.AddTriangle(start, start + 1, start + 2);
            vh.AddTriangle(start, start + 2, start + 3);
        }

        private static void AddRectStroke(VertexHelper vh, Rect rect, float stroke, Color color)
        {
            // The thickness is clamped to half the width and half the height so the bands never
            // overlap. For example, a 20x10 rect with stroke 8 gives t = 5: the top and bottom
            // bands cover the whole height, and the side bands get height 0.
            float t = Mathf.Min(stroke, rect.width * 0.5f, rect.height * 0.5f);
            // The top and bottom bands span the full width. The side bands fit between them so
            // that no corner is drawn twice.
            AddRect(vh, new Rect(rect.xMin, rect.yMax - t, rect.width, t), color);
            AddRect(vh, new Rect(rect.xMin, rect.yMin, rect.width, t), color);
            AddRect(vh, new Rect(rect.xMin, rect.yMin + t, t, rect.height - t * 2f), color);
            AddRect(vh, new Rect(rect.xMax - t, rect.yMin + t, t, rect.height - t * 2f), color);
        }

        private static void AddEllipse(VertexHelper vh, Rect rect, Color color)
        {
            Vector2 center = rect.center;
            // Both radii are at least 1, so a zero-sized rect still yields a tiny visible ellipse.
            float rx = Mathf.Max(1f, rect.width * 0.5f);
            float ry = Mathf.Max(1f, rect.height * 0.5f);
            int segments = 32;
            int baseVert = vh.currentVertCount;
            vh.AddVert(new Vector3(center.x, center.y), color, new Vector2(0.5f, 0.5f));
            // The loop runs to segments inclusive, which adds 33 rim vertices. The last one
            // repeats the first at 2π, so the final fan triangle closes the loop without wrapping
            // an index.
            for (int i = 0; i <= segments; i++)
            {
                float t = i / (float) segments * Mathf.PI * 2f;
                vh.AddVert(new Vector3(center.x + Mathf.Cos(t) * rx, center.y + Mathf.Sin(t) * ry), color,
                    Vector2.zero);
            }

            for (int i = 0; i < segments; i++)
            {
                vh.AddTriangle(baseVert, baseVert + i + 1, baseVert + i + 2);
            }
        }

        private static void AddEllipseRing(VertexHelper vh, Rect rect, float stroke, Color color)
        {
            Vector2 center = rect.center;
            float outerX = Mathf.Max(1f, rect.width * 0.5f);
            float outerY = Mathf.Max(1f, rect.height * 0.5f);
            // The inner radius is the outer radius minus the stroke, floored at 0.5. For example,
            // outer 10 and stroke 4 give inner 6. A stroke at least as large as the radius fills
            // nearly the whole ellipse.
            float innerX = Mathf.Max(0.5f, outerX - stroke);
            float innerY = Mathf.Max(0.5f, outerY - stroke);
            int segments = 32;
            int baseVert = vh.currentVertCount;
            for (int i = 0; i <= segments; i++)
            {
                float t = i / (float) segments * Mathf.PI * 2f;
                float cos = Mathf.Cos(t);
                float sin = Mathf.Sin(t);
                vh.AddVert(new Vector3(center.x + cos * outerX, center.y + sin * outerY), color, Vector2.zero);
                vh.AddVert(new Vector3(center.x + cos * innerX, center.y + sin * innerY), color, Vector2.zero);
            }

            // Vertices are interleaved as outer, inner per angle. Each segment's quad joins two
            // consecutive outer vertices with their inner partners.
            for (int i = 0; i < segments; i++)
            {
                int o0 = baseVert + i * 2;
                int i0 = o0 + 1;
                int o1 = o0 + 2;
                int i1 = o0 + 3;
                vh.AddTriangle(o0, o1, i1);
                vh.AddTriangle(o0, i1, i0);
            }
        }

        /// <summary>
        /// The apex is at the top centre and the base runs along the bottom edge.
        /// </summary>
        private static void AddTriangle(VertexHelper vh, Rect rect, Color color)
        {
            int start = vh.currentVertCount;
            vh.AddVert(new Vector3(rect.center.x, rect.yMax), color, Vector2.zero);
            vh.AddVert(new Vector3(rect.xMin, rect.yMin), color, Vector2.zero);
            vh.AddVert(new Vector3(rect.xMax, rect.yMin), color, Vector2.zero);
            vh.AddTriangle(start, start + 1, start + 2);
        }

        private static void AddTriangleStroke(VertexHelper vh, Rect rect, float stroke, Color color)
        {
            Vector2 a = new Vector2(rect.center.x, rect.yMax);
            Vector2 b = new Vector2(rect.xMin, rect.yMin);
            Vector2 c = new Vector2(rect.xMax, rect.yMin);
            AddEdge(vh, a, b, stroke, color);
            AddEdge(vh, b, c, stroke, color);
            AddEdge(vh, c, a, stroke, color);
        }

        private static void AddEdge(VertexHelper vh, Vector2 from, Vector2 to, float width, Color color)
        {
            Vector2 delta = to - from;
            // Edges shorter than 0.1 units (squared length below 0.01) are skipped, because their
            // normal could not be normalised.
            if (delta.sqrMagnitude < 0.01f)
            {
                return;
            }
            // The perpendicular is scaled to half the width. For example, an edge from (0,0) to
            // (10,0) with width 4 gives a normal of (0,2) and the quad (0,-2), (0,2), (10,2),
            // (10,-2).
            Vector2 normal = new Vector2(-delta.y, delta.x).normalized * (width * 0.5f);
            int start = vh.currentVertCount;
            vh.AddVert(from - normal, color, Vector2.zero);
            vh.AddVert(from + normal, color, Vector2.zero);
            vh.AddVert(to + normal, color, Vector2.zero);
            vh.AddVert(to - normal, color, Vector2.zero);
            vh.AddTriangle(start, start + 1, start + 2);
            vh.AddTriangle(start, start + 2, start + 3);
        }
    }
}
