/*
 * Static helpers for Vector2 ranges, for normalizing and remapping floats, and for mapping axes to
 * directions. Other helpers project a point onto a line, ray or segment, and fit, reset or test
 * pickupables against colliders and drop zones. A Vector2 range may come in either order, because
 * min and max are found by comparison. The projection helpers share t0, the projected point's
 * position from pointA (0) to pointB (1).
 */
using UnityEngine;

namespace SolreTix
{
    public static class MathExtensions
    {
        public static float min(this Vector2 range)
        {
            return range.x < range.y ? range.x : range.y;
        }

        public static float max(this Vector2 range)
        {
            return range.x > range.y ? range.x : range.y;
        }

        /// <summary>
        /// (5, 2) gives 5 − 2 = 3, whichever order the values come in.
        /// </summary>
        public static float length(this Vector2 range)
        {
            return range.max() - range.min();
        }

        /// <summary>
        /// 7 between 5 and 10 gives 0.4. Equal min and max divide by zero.
        /// </summary>
        public static float NormalizeBetween(this float value, float min, float max)
        {
            return (value - min) / (max - min);
        }

        /// <summary>
        /// Treats the range as −max to max. With max 10, −10 gives 0, 0 gives 0.5 and 10 gives 1.
        /// </summary>
        public static float NormalizeBetween(this float value, float max)
        {
            return (value + max) / (max + max);
        }

        /// <summary>
        /// newMax comes before newMin, so Remap(7, 5, 10, 100, 0) gives 0.4 · (100 − 0) + 0 = 40.
        /// </summary>
        public static float Remap(this float value, float min, float max, float newMax, float newMin)
        {
            return value.NormalizeBetween(min, max) * (newMax - newMin) + newMin;
        }

        public static float RemapNormal(this float value, float Max, float Min)
        {
            return value * (Max - Min) + Min;
        }

        /// <summary>
        /// Pads non-negative values with a space to line up with negatives and rounds to two
        /// places, so 3.14159 gives " 3.14" and −2.5 gives "-2.5".
        /// </summary>
        public static string StringRound(this float f)
        {
            return (f >= 0f ? " " : "") + System.Math.Round(f, 2);
        }

        public static Vector3 AxisDirection(this Transform transform, MathAxis axis)
        {
            switch (axis)
            {
                case MathAxis.X:
                    return transform.right;
                case MathAxis.Y:
                    return transform.up;
                default:
                    return transform.forward;
            }
        }

        public static Vector3 ReferenceDirection(this Transform transform, MathAxis axis)
        {
            switch (axis)
            {
                case MathAxis.X:
                    return transform.up;
                case MathAxis.Y:
                    return transform.right;
                default:
                    return transform.up;
            }
        }




        public static Vector3 EulersAngles(this MathAxis axis)
        {
            switch (axis)
            {
                case MathAxis.X:
                    return new Vector3(1, 0, 0);
                case MathAxis.Y:
                    return new Vector3(0, 1, 0);
                default:
                    return new Vector3(0, 0, 1);
            }
        }




        /// <summary>
        /// Projects target onto the infinite line through pointA and pointB. With A at the origin,
        /// B at (2,0,0) and target (1,5,0), t0 is 0.5 and the result is (1,0,0). Coincident points
        /// give a NaN t0.
        /// </summary>
        public static Vector3 CalcIntersection(Vector3 pointA, Vector3 pointB, Vector3 target)
        {
            Vector3 m = pointB - pointA;
            float t0 = Vector3.Dot(m, target - pointA) / Vector3.Dot(m, m);
            Vector3 pointOnLine = pointA + t0 * m;
            return pointOnLine;
        }

        /// <summary>
        /// Uses the same projection but limits t0: a Ray keeps t0 ≥ 0, a Segment keeps it between 0
        /// and 1, and other line types are unbounded. With the points above, target (3,1,0) gives
        /// t0 1.5, which returns pointB for a Segment.
        /// </summary>
        public static Vector3 GetIntersection(LineType lineType, Vector3 pointA, Vector3 pointB, Vector3 target)
        {
            Vector3 m = pointB - pointA;
            float t0 = Vector3.Dot(m, target - pointA) / Vector3.Dot(m, m);
            switch (lineType)
            {
                case LineType.Ray:
                    if (t0 < 0) return pointA;
                    break;
                case LineType.Segment:
                    if (t0 < 0) return pointA;
                    if (t0 > 1) return pointB;
                    break;
            }
            return pointA + t0 * m;
        }

        /// <summary>
        /// t0 is the raw value before clamping, so callers can tell how far past an end the target
        /// lies.
        /// </summary>
        public static Vector3 GetIntersection(LineType lineType, Vector3 pointA, Vector3 pointB, Vector3 target, out float t0)
        {
            Vector3 m = pointB - pointA;
            t0 = Vector3.Dot(m, target - pointA) / Vector3.Dot(m, m);
            switch (lineType)
            {
                case LineType.Ray:
                    if (t0 < 0) return pointA;
                    break;
                case LineType.Segment:
                    if (t0 < 0) return pointA;
                    if (t0 > 1) return pointB;
                    break;
            }
            return pointA + t0 * m;
        }


        public static Vector3 CalcIntersection(Vector3 pointA, Vector3 m, float t0)
        {
            return pointA + t0 * m;
        }

        public static Vector3 GetDirection(this Transform transform, MathAxis axis)
        {
            switch (axis)
            {
                case MathAxis.X:
                    return transform.right;
                case MathAxis.Y:
                    return transform.up;
                default:
                    return transform.forward;
            }
        }

        public static Vector3 ToDirection(this MathAxis axis)
        {
            switch (axis)
            {
                case MathAxis.X:
                    return Vector3.right;
                case MathAxis.Y:
                    return Vector3.up;
                default:
                    return Vector3.forward;
            }
        }

        /// <summary>
        /// NaN fails both tests and gives 1.
        /// </summary>
        public static float Sheer(this float value)
        {
            if (value == 0)
                return 0;
            if (value < 0)
                return -1;
            return 1;
        }

        /// <summary>
        /// Scales uniformly by the smallest per-axis ratio of target size to current Bounds size,
        /// so the object fits on every axis. Bounds (2,1,1) against a target of (1,1,1) gives
        /// ratios (0.5,1,1) and sets the scale to OriginalScale · 0.5.
        /// </summary>
        public static void FitBounds(this IPickupable pickupable, Collider target)
        {
            var oldScale = pickupable.OriginalScale;
            var eRef = pickupable.Bounds.size;

            Debug.Log("Old Extents " + eRef);
            var targetExtents = target.bounds.size;
            var ratio = new Vector3(targetExtents.x / eRef.x, targetExtents.y / eRef.y, targetExtents.z / eRef.z);

            var min = System.Math.Min(ratio.x, System.Math.Min(ratio.y, ratio.z));
            var max = System.Math.Max(ratio.x, System.Math.Max(ratio.y, ratio.z));
            Debug.Log("Min:Max:OScale " + min + ":" + max + ":" + oldScale);

            pickupable.Transform.localScale = pickupable.OriginalScale * min;
            Debug.Log("Fit Extents " + Vector3.Scale(pickupable.Bounds.extents, pickupable.Transform.lossyScale));
        }

        /// <summary>
        /// Starts from a zero-size box at the first collider's center and grows it to cover every
        /// collider, so an empty list throws. With nullRot, each collider is measured while its
        /// rotation is set to zero, and the rotation is restored afterwards.
        /// </summary>
        public static Bounds Encapsulate(this System.Collections.Generic.List<Collider> colliders, bool nullRot = false)
        {
            var rBounds = colliders[0].bounds;
            var targetBounds = new Bounds(rBounds.center, Vector3.zero);

            if (nullRot)
            {
                foreach (var item in colliders)
                {
                    var t = item.transform.eulerAngles;
                    item.transform.eulerAngles = Vector3.zero;
                    targetBounds.Encapsulate(item.bounds);
                    item.transform.eulerAngles = t;
                }
            }
            else
            {

                foreach (var item in colliders)
                {
                    targetBounds.Encapsulate(item.bounds);

                }
            }
            return targetBounds;
        }

        public static void ResetScale(this IPickupable pickupable)
        {
            pickupable.Transform.localScale = pickupable.OriginalScale;
        }


        /// <summary>
        /// Accepts when the zone allows several items or is empty, the pickupable is non-null, and
        /// the zone's tag is empty or matches the object's tag.
        /// </summary>
        public static bool IsSnappable(this IPickupable pickupable, DropZone dropZone)
        {
            var zoneTag = dropZone.SnapableTag;
            return (dropZone.AllowsMultiple || dropZone.isEmpty) && pickupable != null && (string.IsNullOrEmpty(zoneTag) || pickupable.Transform.tag == zoneTag);
        }

    }
}
