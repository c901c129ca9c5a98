/*
 * Turns a polyline into a thick UI mesh with round caps and round joins. SetStroke copies the
 * points and width and marks the mesh dirty. OnPopulateMesh then walks the segments, skipping
 * points too close to the previous one, and emits a start cap, a quad per segment, a fan on the
 * outer side of each turn and an end cap. A single point, or points that never move far enough,
 * become a disc. Every arc is a triangle fan whose step count keeps the chord within a fixed
 * distance of the true curve.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrabeMex.Scratchpad {
    [RequireComponent(typeof(CanvasRenderer))]
    public class ScratchpadStrokeGraphic : MaskableGraphic {
        /// <summary>
        /// Points closer than 0.01 units to the current segment start are skipped, so repeated
        /// samples don't produce zero-length segments.
        /// </summary>
        private const float MinSegmentLengthSqr = 0.0001f;
        /// <summary>
        /// A join is skipped when its outer arc would be shorter than 0.4 units, so gentle bends
        /// don't get slivers of triangles.
        /// </summary>
        private const float MinCornerGap = 0.4f;
        /// <summary>
        /// This is the largest allowed gap between an arc and its straight chords; ArcSteps uses it
        /// to choose the step count.
        /// </summary>
        private const float MaxSagitta = 0.5f;
        private const int MaxArcSteps = 32;

        private readonly List<Vector2> _points = new List<Vector2>();
        private float _width = 8f;

        public void SetStroke(IReadOnlyList<Vector2> relativePoints, float width, Color color) {
            _points.Clear();
            if (relativePoints != null) for (int i = 0; i < relativePoints.Count; i++) _points.Add(relativePoints[i]);
            // An empty input becomes a single zero point, which OnPopulateMesh draws as a disc.
            if (_points.Count == 0) _points.Add(Vector2.zero);
            // The width is clamped to at least 1, so the half width used for caps and arcs never
            // reaches zero.
            _width = Mathf.Max(1f, width); this.color = color; SetVerticesDirty(); SetMaterialDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vh) {
            vh.Clear();
            if (_points.Count == 0) return;
            float half = _width * 0.5f;
            Color32 fill = color;
            int from, to;
            Vector2 dir;
            // If no point is far enough from the first, the stroke is a dot: a full disc of half
            // the width.
            if (!TryFindSegment(0, out from, out to, out dir)) { AddDisc(vh, _points[0], half, fill); return; }

            Vector2 capNormal = LeftNormal(dir, half);
            // The start cap sweeps +PI counterclockwise from the left normal through the backward
            // direction to the right normal, rounding off the start behind the first segment.
            AddArc(vh, _points[from], capNormal, -capNormal, Mathf.PI, fill);
            while (true) {
                AddSegment(vh, _points[from], _points[to], dir, half, fill);
                int nextFrom, nextTo;
                Vector2 nextDir;
                if (!TryFindSegment(to, out nextFrom, out nextTo, out nextDir)) {
                    Vector2 tipNormal = LeftNormal(dir, half);
                    // The end cap sweeps -PI clockwise from the left normal through the forward
                    // direction, rounding off the tip.
                    AddArc(vh, _points[to], tipNormal, -tipNormal, -Mathf.PI, fill);
                    return;
                }
                AddJoin(vh, _points[to], dir, nextDir, half, fill);
                from = nextFrom;
                to = nextTo;
                dir = nextDir;
            }
        }

        /// <summary>
        /// The search starts at start and returns the first later point at least 0.01 away, with
        /// the unit direction toward it. False means no such point remains.
        /// </summary>
        private bool TryFindSegment(int start, out int from, out int to, out Vector2 dir) {
            from = start;
            Vector2 origin = _points[start];
            int count = _points.Count;
            for (int next = start + 1; next < count; next++) {
                Vector2 delta = _points[next] - origin;
                float lengthSqr = delta.sqrMagnitude;
                if (lengthSqr < MinSegmentLengthSqr) continue;
                dir = delta / Mathf.Sqrt(lengthSqr);
                to = next;
                return true;
            }
            to = -1;
            dir = default;
            return false;
        }

        private static void AddJoin(VertexHelper vh, Vector2 point, Vector2 dirIn, Vector2 dirOut, float half, Color32 color) {
            float cross = dirIn.x * dirOut.y - dirIn.y * dirOut.x;
            float dot = dirIn.x * dirOut.x + dirIn.y * dirOut.y;
            // The signed turn angle is positive for a left (counterclockwise) turn and negative
            // for a right turn, and lies in -PI..PI.
            float angle = Mathf.Atan2(cross, dot);
            // For example, with width 8 the half width is 4, so turns under 0.1 radians get no
            // join.
            if (half * Mathf.Abs(angle) < MinCornerGap) return;
            Vector2 nIn = LeftNormal(dirIn, half);
            Vector2 nOut = LeftNormal(dirOut, half);
            // On a left turn the gap opens on the right side, so the arc runs from -nIn to -nOut.
            // On a right turn it runs along the left normals.
            if (angle > 0f) AddArc(vh, point, -nIn, -nOut, angle, color);
            else AddArc(vh, point, nIn, nOut, angle, color);
        }

        private static void AddDisc(VertexHelper vh, Vector2 center, float radius, Color32 color) {
            Vector2 from = new Vector2(radius, 0f);
            AddArc(vh, center, from, from, Mathf.PI * 2f, color);
        }

        private static void AddSegment(VertexHelper vh, Vector2 a, Vector2 b, Vector2 dir, float half, Color32 color) {
            Vector2 n = LeftNormal(dir, half);
            int index = vh.currentVertCount;
            // The quad's corners lie at ±half along the normal at each end. Its two triangles
            // share the diagonal from index to index+2.
            vh.AddVert(a - n, color, Vector2.zero);
            vh.AddVert(a + n, color, Vector2.zero);
            vh.AddVert(b + n, color, Vector2.zero);
            vh.AddVert(b - n, color, Vector2.zero);
            vh.AddTriangle(index, index + 1, index + 2);
            vh.AddTriangle(index, index + 2, index + 3);
        }

        private static void AddArc(VertexHelper vh, Vector2 center, Vector2 from, Vector2 to, float sweep, Color32 color) {
            float radius = from.magnitude;
            float absSweep = Mathf.Abs(sweep);
            // A near-zero radius or sweep would add only a degenerate fan, so nothing is emitted.
            if (radius < 0.001f || absSweep < 0.001f) return;
            int steps = ArcSteps(radius, absSweep);
            int centerIndex = vh.currentVertCount;
            vh.AddVert(center, color, Vector2.zero);
            float start = Mathf.Atan2(from.y, from.x);
            int prev = vh.currentVertCount;
            vh.AddVert(center + from, color, Vector2.zero);
            float inv = 1f / steps;
            for (int step = 1; step <= steps; step++) {
                float angle = start + sweep * (step * inv);
                // The last vertex is set to `to` exactly rather than computed, so float rounding
                // leaves no seam with the neighbouring segment's corner.
                Vector2 point = step == steps ? to : new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius;
                int index = vh.currentVertCount;
                vh.AddVert(center + point, color, Vector2.zero);
                vh.AddTriangle(centerIndex, prev, index);
                prev = index;
            }
        }

        private static int ArcSteps(float radius, float absSweep) {
            // For a chord the sagitta is about r·θ²/8, so θ = sqrt(8·0.5/r). A radius of 4 gives 1
            // radian per step, so a PI cap takes 4 steps and a full disc 7. The radius is treated
            // as at least 1, and the count is clamped to 1..32.
            float stepAngle = Mathf.Sqrt(8f * MaxSagitta / Mathf.Max(radius, 1f));
            return Mathf.Clamp(Mathf.CeilToInt(absSweep / stepAngle), 1, MaxArcSteps);
        }

        /// <summary>
        /// The direction is rotated 90° counterclockwise and scaled, giving the offset to the
        /// stroke's left edge.
        /// </summary>
        private static Vector2 LeftNormal(Vector2 dir, float half) { return new Vector2(-dir.y, dir.x) * half; }
    }
}
