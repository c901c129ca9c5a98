/*
 * Snaps scratchpad boxes and lines in sheet-local space to three guide positions per axis: the
 * sheet center (0) and the two sheet edges (plus and minus half the sheet size), within 16 units.
 * Move and line-move take the axis-aligned bounds of the shape and shift it so its nearest edge or
 * center lands on a guide, while point snap moves each coordinate on its own. Resize variants
 * measure how a rotated box's bounds respond to a small change in one free edge or in a uniform
 * scale, then solve linearly for the change that puts a feature on a guide, dropping results under
 * 24 units. Each returns a ScratchpadSnapResult whose flags and coordinates ShowGuides uses to
 * place the guide lines, and the rotation helpers round angles to 15-degree steps.
 */
using UnityEngine;

namespace BrabeMex.Scratchpad
{
    /// <summary>Result of an align-snap pass in sheet-local space.</summary>
    public struct ScratchpadSnapResult
    {
        /// <summary>
        /// Snapped box center; only SnapMove fills it, while the other snaps write their results
        /// through ref parameters and leave it zero.
        /// </summary>
        public Vector2 Position;
        /// <summary>
        /// True when a vertical guide line (fixed x) was hit, with X holding that guide's x;
        /// Horizontal and Y work the same way for a fixed y.
        /// </summary>
        public bool Vertical;
        public bool Horizontal;
        public float X;
        public float Y;

        /// <summary>
        /// All flags false and all values zero, meaning no snap; passing it to ShowGuides hides
        /// both lines.
        /// </summary>
        public static ScratchpadSnapResult None => default;
    }

    /// <summary>Align guide lines shown while snapping.</summary>
    public sealed class ScratchpadSnapGuideOverlay
    {
        /// <summary>
        /// Vertical is placed at result.X and Horizontal at result.Y; either may be null and is
        /// then skipped.
        /// </summary>
        public RectTransform Vertical;
        public RectTransform Horizontal;
    }

    /// <summary>Snaps dragging/resizing boxes to sheet and center guides.</summary>
    public static class ScratchpadAlignSnap
    {
        /// <summary>
        /// Smallest width and height, in local units, that a resize snap may leave; snaps that
        /// would go below it are dropped.
        /// </summary>
        private const float MinSize = 24f;
        /// <summary>
        /// Minimum change of a bounds feature per unit of edge or scale change; weaker responses
        /// are skipped because dividing by them would give huge, unstable corrections.
        /// </summary>
        private const float DerivEpsilon = 0.05f;

        public static void ShowGuides(ScratchpadSnapGuideOverlay overlay, in ScratchpadSnapResult result)
        {
            if (overlay == null) return;
            SetLine(overlay.Vertical, result.Vertical, true, result.X);
            SetLine(overlay.Horizontal, result.Horizontal, false, result.Y);

            // Moves the guides' parent to the last sibling so it draws over the boxes; only the
            // vertical line's parent is raised.
            if (overlay.Vertical != null)
            {
                var parent = overlay.Vertical.parent as RectTransform;
                parent?.SetAsLastSibling();
            }
        }

        public static void HideGuides(ScratchpadSnapGuideOverlay overlay)
        {
            if (overlay == null) return;
            if (overlay.Vertical != null) overlay.Vertical.gameObject.SetActive(false);
            if (overlay.Horizontal != null) overlay.Horizontal.gameObject.SetActive(false);
        }

        /// <summary>Move a box by its rotated AABB against sheet & center guides.</summary>
        public static ScratchpadSnapResult SnapMove(Vector2 position, Vector2 size, float rotation, Vector2 sheetSize)
        {
            // Uses the rotated box's axis-aligned bounds, so a tilted box snaps by its outer
            // corners rather than by its own edges.
            GetBoxAabb(position, size, rotation, out var left, out var right, out var bottom, out var top);
            var delta = SnapAabbDelta(left, right, bottom, top, sheetSize, out var result);
            // The delta is added to the center because the whole box translates.
            result.Position = position + delta;
            return result;
        }

        /// <summary>Translate a line as a whole by its edge AABB against guides.</summary>
        public static ScratchpadSnapResult SnapLineMove(ref Vector2 start, ref Vector2 end, Vector2 sheetSize)
        {
            // Thickness is ignored and only the endpoints' bounds are snapped; both endpoints
            // shift by the same delta, so length and angle stay.
            var left = Mathf.Min(start.x, end.x);
            var right = Mathf.Max(start.x, end.x);
            var bottom = Mathf.Min(start.y, end.y);
            var top = Mathf.Max(start.y, end.y);
            var delta = SnapAabbDelta(left, right, bottom, top, sheetSize, out var result);
            start += delta;
            end += delta;
            return result;
        }

        /// <summary>Snap a line endpoint to guides.</summary>
        public static ScratchpadSnapResult SnapPoint(ref Vector2 point, Vector2 sheetSize)
        {
            var result = ScratchpadSnapResult.None;
            var halfW = sheetSize.x * 0.5f;
            var halfH = sheetSize.y * 0.5f;
            // Each axis snaps separately, so a point may hit a vertical guide, a horizontal one,
            // both or neither.
            if (TryClosestTarget(point.x, halfW, 16f, out var snappedX))
            {
                point.x = snappedX;
                result.Vertical = true;
                result.X = snappedX;
            }

            if (TryClosestTarget(point.y, halfH, 16f, out var snappedY))
            {
                point.y = snappedY;
                result.Horizontal = true;
                result.Y = snappedY;
            }

            return result;
        }

        /// <summary>Snap a rotated resize: the free edge's centerline moves along its (rotated) axis to the
        /// nearest guide line. Anchored/origin edges never move, so the box stays synced with its anchor.</summary>
        public static ScratchpadSnapResult SnapResize(Vector2 origin, float rotation, ref Vector2 min, ref Vector2 max,
            bool freeMinX, bool freeMaxX, bool freeMinY, bool freeMaxY, Vector2 sheetSize)
        {
            var result = ScratchpadSnapResult.None;
            var halfW = sheetSize.x * 0.5f;
            var halfH = sheetSize.y * 0.5f;

            // The x pass runs first and changes min and max in place, so the y pass measures the
            // already adjusted box.
            if (SnapFreeAxis(origin, rotation, ref min, ref max, freeMinX, freeMaxX, true, halfW,
                    out var guideX))
            {
                result.Vertical = true; // axis guide: vertical line at x = guideX
                result.X = guideX;
            }

            if (SnapFreeAxis(origin, rotation, ref min, ref max, freeMinY, freeMaxY, false, halfH,
                    out var guideY))
            {
                result.Horizontal = true;
                result.Y = guideY;
            }

            return result;
        }

        /// <summary>Snap a uniform rotated resize by scaling both anchored edges about a pivot.</summary>
        public static ScratchpadSnapResult SnapResizeUniform(Vector2 origin, float rotation, Vector2 pivot,
            ref Vector2 min, ref Vector2 max, Vector2 sheetSize)
        {
            var result = ScratchpadSnapResult.None;
            var halfW = sheetSize.x * 0.5f;
            var halfH = sheetSize.y * 0.5f;
            // best starts at the 16-unit threshold and shrinks to each accepted distance, so a
            // later feature must be at least as close to replace an earlier pick.
            var best = 16f;
            var bestScale = 1f;
            var found = false;
            var foundHorizontal = false;
            var guide = 0f;

            for (var axis = 0; axis < 2; axis++)
            {
                var horizontal = axis == 0;
                var half = horizontal ? halfW : halfH;
                for (var feature = 0; feature < 3; feature++)
                {
                    var current = AxisFeature(origin, rotation, min, max, horizontal, feature);
                    // Probes a 1% growth about the pivot; if even that test box is invalid, this
                    // feature is skipped.
                    if (!ScaleAboutPivot(min, max, pivot, 1.01f, out var testMin, out var testMax)) continue;
                    var perturbed = AxisFeature(origin, rotation, testMin, testMax, horizontal, feature);
                    // Change of the feature per unit of scale, estimated from the 0.01 step.
                    // Example: a feature at 90 that moves to 90.5 gives a derivative of 50.
                    var derivative = (perturbed - current) / 0.01f;
                    if (Mathf.Abs(derivative) < DerivEpsilon) continue;
                    if (!TryClosestTarget(current, half, best, out var target)) continue;

                    // Linear solve for the scale that puts the feature on the target. Continuing
                    // the example with target 100: scale = 1 + 10 / 50 = 1.2.
                    var scale = 1f + (target - current) / derivative;
                    // The solved scale must itself give a positive box of at least 24 units a
                    // side, or this candidate is dropped.
                    if (!ScaleAboutPivot(min, max, pivot, scale, out _, out _)) continue;
                    best = Mathf.Abs(current - target);
                    bestScale = scale;
                    found = true;
                    foundHorizontal = horizontal;
                    guide = target;
                }
            }

            if (!found || !ScaleAboutPivot(min, max, pivot, bestScale, out var nextMin, out var nextMax))
                return result;

            min = nextMin;
            max = nextMax;
            // Only the single closest feature over both axes is applied, so just one guide line is
            // reported.
            if (foundHorizontal)
            {
                result.Vertical = true;
                result.X = guide;
            }
            else
            {
                result.Horizontal = true;
                result.Y = guide;
            }
            return result;
        }

        /// <summary>
        /// Scales both corners away from the pivot. The outputs are always written, but the method
        /// returns false when scale is not positive or either side falls below MinSize, and callers
        /// then ignore them.
        /// </summary>
        private static bool ScaleAboutPivot(Vector2 min, Vector2 max, Vector2 pivot, float scale,
            out Vector2 nextMin, out Vector2 nextMax)
        {
            nextMin = pivot + (min - pivot) * scale;
            nextMax = pivot + (max - pivot) * scale;
            return scale > 0f && nextMax.x - nextMin.x >= MinSize && nextMax.y - nextMin.y >= MinSize;
        }

        public static float SnapRotation(float rotation)
        {
            // Rounds to the nearest multiple of 15 degrees, e.g. 37 / 15 = 2.47, which rounds to 2
            // and gives 30.
            return Mathf.Round(rotation / 15f) * 15f;
        }

        /// <summary>Snap the resulting rotation of a drag delta, returning the snapped delta.</summary>
        public static float SnapAngleDelta(float startAngle, float delta)
        {
            var snapped = SnapRotation(startAngle + delta);
            // DeltaAngle gives the shortest signed difference, so wrapping works: start 350 plus
            // 20 is 370, which snaps to 375, and the returned delta is 25.
            return Mathf.DeltaAngle(startAngle, snapped);
        }

        // ---- core ----

        private static Vector2 SnapAabbDelta(float left, float right, float bottom, float top, Vector2 sheetSize,
            out ScratchpadSnapResult result)
        {
            result = ScratchpadSnapResult.None;
            var delta = Vector2.zero;
            var halfW = sheetSize.x * 0.5f;
            var halfH = sheetSize.y * 0.5f;

            // Each axis snaps independently, and a miss on one leaves its delta at zero.
            if (TrySnapDelta(left, (left + right) * 0.5f, right, halfW, out var dx, out var gx))
            {
                delta.x = dx;
                result.Vertical = true;
                result.X = gx;
            }

            if (TrySnapDelta(bottom, (bottom + top) * 0.5f, top, halfH, out var dy, out var gy))
            {
                delta.y = dy;
                result.Horizontal = true;
                result.Y = gy;
            }

            return delta;
        }

        /// <summary>Try to snap the min/center/max trio of an axis to the guide set.</summary>
        private static bool TrySnapDelta(float min, float center, float max, float half, out float delta,
            out float guide)
        {
            delta = 0f;
            guide = 0f;
            var best = 16f;
            var found = false;

            // Sources are tried as min, max, then center against a shared best distance, and ties
            // are accepted, so the center wins over an edge at equal distance. Example with half
            // 400: left -390 and right -190 put the left edge 10 from the guide at -400, giving
            // delta -10, and neither other source is within 10.
            if (TrySource(min, half, ref best, ref delta, ref guide)) found = true;
            if (TrySource(max, half, ref best, ref delta, ref guide)) found = true;
            if (TrySource(center, half, ref best, ref delta, ref guide)) found = true;
            return found;
        }

        private static bool TrySource(float source, float half, ref float best, ref float delta, ref float guide)
        {
            if (!TryClosestTarget(source, half, best, out var target)) return false;
            best = Mathf.Abs(source - target);
            delta = target - source;
            guide = target;
            return true;
        }

        /// <summary>
        /// target starts as the value itself, so it is unchanged when no candidate is within the
        /// threshold.
        /// </summary>
        private static bool TryClosestTarget(float value, float half, float threshold, out float target)
        {
            target = value;
            var best = threshold;
            var found = false;

            // Candidates are tried as center, low edge, then high edge; at equal distance the
            // later one wins.
            if (TryCandidate(value, 0f, ref best, ref target)) found = true;
            if (TryCandidate(value, -half, ref best, ref target)) found = true;
            if (TryCandidate(value, half, ref best, ref target)) found = true;
            return found;
        }

        private static bool TryCandidate(float value, float candidate, ref float best, ref float target)
        {
            var distance = Mathf.Abs(value - candidate);
            // A distance equal to the threshold or to the current best still qualifies.
            if (distance > best) return false;
            best = distance;
            target = candidate;
            return true;
        }

        /// <summary>Tilt-aware: move ONE free edge along its rotated axis so its feature lands on a guide;
        /// that edge's position becomes the guide. Anchored edge stays exactly synced with the anchor.</summary>
        private static bool SnapFreeAxis(Vector2 origin, float rotation, ref Vector2 min, ref Vector2 max,
            bool freeMin, bool freeMax, bool horizontal, float half, out float guide)
        {
            guide = 0f;
            // With no free edge on this axis, nothing can move.
            if (!freeMin && !freeMax) return false;

            // Saved so that a snap which makes the box too small can be undone.
            var originalMin = min;
            var originalMax = max;
            var best = 16f;
            var deltaBest = 0f;
            var guideBest = 0f;
            var found = false;
            // Features are the left, center and right (or bottom, center and top) of the rotated
            // box's sheet-space bounds.
            for (var feature = 0; feature < 3; feature++)
            {
                var current = AxisFeature(origin, rotation, min, max, horizontal, feature);
                // When both edges are free, the min edge is the one moved.
                var perturbed = Perturbed(min, max, freeMin, horizontal, 1f, out var testMax);
                // Response of the feature to a 1-unit move of the free edge. Example at rotation
                // 0, origin 0, min (-50,-50), max (90,50), free max x: right goes from 90 to 91
                // (derivative 1), center from 20 to 20.5 (0.5), and left stays at -50 and is
                // skipped.
                var derivative = AxisFeature(origin, rotation, perturbed, testMax, horizontal, feature) - current;
                if (Mathf.Abs(derivative) < DerivEpsilon) continue;
                if (!TryClosestTarget(current, half, best, out var target)) continue;
                best = Mathf.Abs(current - target);
                // Edge move that lands the feature on the guide; in the example on a 200-wide
                // sheet, right at 90 snaps to the edge guide at 100, so max.x grows by 10.
                deltaBest = (target - current) / derivative;
                guideBest = target;
                found = true;
            }

            if (!found) return false;

            ApplyAxis(ref min, ref max, freeMin, horizontal, deltaBest);

            // Keep the box usable; if the move collapses it, drop the snap.
            if (max.x - min.x < MinSize || max.y - min.y < MinSize)
            {
                min = originalMin;
                max = originalMax;
                return false;
            }

            guide = guideBest;
            return true;
        }

        /// <summary>Offset the free edge of a local AABB on the chosen axis, returning the shifted min and max.</summary>
        private static Vector2 Perturbed(Vector2 min, Vector2 max, bool freeMin, bool horizontal, float eps,
            out Vector2 nextMax)
        {
            // The fixed edge is returned as passed in, and only the free side is offset by eps on
            // the chosen axis.
            nextMax = max;
            if (freeMin)
            {
                if (horizontal) min.x += eps;
                else min.y += eps;
            }
            else
            {
                if (horizontal) nextMax.x += eps;
                else nextMax.y += eps;
            }

            return min;
        }

        /// <summary>
        /// Applies the solved delta to the same edge that Perturbed probed.
        /// </summary>
        private static void ApplyAxis(ref Vector2 min, ref Vector2 max, bool freeMin, bool horizontal, float delta)
        {
            if (freeMin)
            {
                if (horizontal) min.x += delta;
                else min.y += delta;
            }
            else
            {
                if (horizontal) max.x += delta;
                else max.y += delta;
            }
        }

        /// <summary>A feature (0=near edge, 1=center, 2=far edge) of a local AABB projected on an axis.</summary>
        private static float AxisFeature(Vector2 origin, float rotation, Vector2 min, Vector2 max, bool horizontal, int feature)
        {
            // Bounds are rebuilt from min and max on each call, so a probed box yields its own
            // feature values.
            GetLocalAabb(origin, rotation, min, max, out var left, out var right, out var bottom, out var top);
            if (horizontal)
            {
                return feature switch { 0 => left, 1 => (left + right) * 0.5f, _ => right };
            }

            return feature switch { 0 => bottom, 1 => (bottom + top) * 0.5f, _ => top };
        }

        /// <summary>World AABB of a local-space box rotated about the sheet origin.</summary>
        private static void GetLocalAabb(Vector2 origin, float rotation, Vector2 min, Vector2 max,
            out float left, out float right, out float bottom, out float top)
        {
            // min and max describe the box in its own frame; its center is rotated about origin
            // and offset by it, while the size is kept and the rotation is applied again for the
            // bounds.
            var size = max - min;
            var center = (min + max) * 0.5f;
            var worldCenter = origin + ScratchpadPointerUtil.Rotate(center, rotation);
            GetBoxAabb(worldCenter, size, rotation, out left, out right, out bottom, out top);
        }

        private static void GetBoxAabb(Vector2 position, Vector2 size, float rotation, out float left, out float right,
            out float bottom, out float top)
        {
            // Half-extents of the rotated box's axis-aligned bounds; for example, 100 by 50 at 90
            // degrees gives 25 by 50.
            var extents = ScratchpadPointerUtil.RotatedExtents(size, rotation);
            left = position.x - extents.x;
            right = position.x + extents.x;
            bottom = position.y - extents.y;
            top = position.y + extents.y;
        }

        private static void SetLine(RectTransform line, bool on, bool vertical, float value)
        {
            if (line == null) return;
            // Lines not in use are deactivated and keep their previous position.
            line.gameObject.SetActive(on);
            if (!on) return;
            // A vertical line takes value as its x and a horizontal line as its y, relative to its
            // anchors.
            line.anchoredPosition = vertical ? new Vector2(value, 0f) : new Vector2(0f, value);
        }
    }
}
