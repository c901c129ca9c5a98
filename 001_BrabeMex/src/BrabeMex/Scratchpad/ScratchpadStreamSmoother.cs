/*
 * Smooths streamed scratchpad edits so a receiver sees motion instead of jumps between network
 * samples. Callers record each packet with NoteReceive, which adapts the expected receive
 * interval. They feed targets through SetField or SetStroke and call Tick every frame to push
 * eased values into the sheet. Field tracks and the single active stroke share one interval and
 * one per-frame easing factor, so everything settles at the same rate as the incoming stream.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrabeMex.Scratchpad
{
    /// <summary>
    /// Exponential streaming between owner samples: fields lerp toward the
    /// latest target, and a stroke grows toward the points received so far
    /// at a rate matched to the receive interval.
    /// </summary>
    public sealed class ScratchpadStreamSmoother
    {
        /// <summary>
        /// The interval starts at 100 ms, and only gaps between 40 ms and 350 ms are allowed to
        /// adjust it.
        /// </summary>
        private const float DefaultInterval = 0.1f;
        private const float MinInterval = 0.04f;
        private const float MaxInterval = 0.35f;
        /// <summary>
        /// A new stroke that already has more than this many points starts almost fully drawn
        /// instead of replaying from its first point.
        /// </summary>
        private const int SnapCatchupGap = 24;

        private readonly List<FieldTrack> _fields = new List<FieldTrack>();
        /// <summary>
        /// Points currently shown; they ease toward the matching entries of _strokeTarget, and the
        /// list length follows _strokeDisplayCount.
        /// </summary>
        private readonly List<Vector2> _strokeDisplayed = new List<Vector2>();
        private readonly List<Vector2> _strokeTarget = new List<Vector2>();
        /// <summary>
        /// Buffer that is refilled and handed to the sheet, so the sheet never receives
        /// _strokeDisplayed itself.
        /// </summary>
        private readonly List<Vector2> _strokeApply = new List<Vector2>();
        private float _interval = DefaultInterval;
        private float _lastReceiveTime = -1f;

        private string _strokeId;
        private Vector2 _strokeOrigin;
        private Vector2 _strokeOriginTarget;
        private float _strokeWidth = 8f;
        private float _strokeWidthTarget = 8f;
        private Color _strokeColor = Color.black;
        private Color _strokeColorTarget = Color.black;
        /// <summary>
        /// Fractional, so the growth rate can add a partial point per frame; rounding up gives how
        /// many points are shown.
        /// </summary>
        private float _strokeDisplayCount;
        private float _strokeGrowPerSecond;
        private bool _strokeActive;

        /// <summary>
        /// Tracks are not removed when they settle; only StopField, StopElement and Clear remove
        /// them, so this stays true while any track exists.
        /// </summary>
        public bool HasWork => _fields.Count > 0 || _strokeActive;

        /// <summary>Discrete keys commit immediately (no motion in flight).</summary>
        public static bool IsInterpolated(ScratchpadDataKey key)
        {
            // Keys not listed here return false, and SetField ignores them.
            switch (key)
            {
                case ScratchpadDataKey.CanvasColor:
                case ScratchpadDataKey.CanvasBorderColor:
                case ScratchpadDataKey.Position:
                case ScratchpadDataKey.Size:
                case ScratchpadDataKey.Rotation:
                case ScratchpadDataKey.Color:
                case ScratchpadDataKey.FontSize:
                case ScratchpadDataKey.LineStart:
                case ScratchpadDataKey.LineEnd:
                case ScratchpadDataKey.Thickness:
                case ScratchpadDataKey.FillColor:
                case ScratchpadDataKey.StrokeColor:
                case ScratchpadDataKey.StrokeWidth:
                    return true;
                default:
                    return false;
            }
        }

        public void NoteReceive()
        {
            float now = Time.unscaledTime;
            // The first call after construction or Clear only records the time.
            if (_lastReceiveTime > 0f)
            {
                float gap = now - _lastReceiveTime;
                if (gap >= MinInterval && gap <= MaxInterval)
                {
                    // Moves 35% of the way toward the new gap, e.g. interval 0.1 and gap 0.2 give
                    // 0.135.
                    _interval = Mathf.Lerp(_interval, gap, MaxInterval);
                }
            }
            _lastReceiveTime = now;
        }

        public void SetField(ScratchpadSheet sheet, in ScratchpadChange change)
        {
            if (sheet == null || !IsInterpolated(change.Key)) return;

            // Tracks are keyed by page, element and key, with a null page stored as empty.
            FieldTrack track = FindField(change.PageId, change.Id, change.Key);
            if (track == null)
            {
                track = new FieldTrack
                {
                    PageId = change.PageId ?? string.Empty,
                    Id = change.Id,
                    Key = change.Key,
                };

                // First contact starts from the sheet's displayed value.
                if (ScratchpadFieldCodec.TryCapture(sheet, change.Id, change.Key, out ScratchpadChange displayed))
                {
                    ReadValue(displayed, track, true);
                }
                else
                {
                    // When the sheet can't report a value, the change is used as both start and
                    // target, so this field does not animate on first contact.
                    ReadValue(change, track, true);
                }
                _fields.Add(track);
            }
            // Every call, including the first, replaces the target with the received value.
            ReadValue(change, track, false);
        }

        public void SetStroke(string id, Vector2 origin, float width, Color color,
            List<Vector2> points)
        {
            if (string.IsNullOrEmpty(id) || points == null) return;

            CopyPoints(points, _strokeTarget);
            _strokeOriginTarget = origin;
            _strokeWidthTarget = Mathf.Max(1f, width);
            _strokeColorTarget = color;

            // Another update for the same stroke only retargets it, keeping the displayed points
            // and their easing.
            bool restart = !_strokeActive || _strokeId != id;
            _strokeId = id;
            _strokeActive = true;

            if (restart)
            {
                _strokeOrigin = origin;
                _strokeWidth = _strokeWidthTarget;
                _strokeColor = color;

                // For example, a 30-point stroke joined late starts with 29 points shown, and a
                // 10-point stroke starts with none.
                int initial = _strokeTarget.Count > SnapCatchupGap
                    ? _strokeTarget.Count - 1
                    : 0;
                _strokeDisplayCount = initial;
                _strokeDisplayed.Clear();
                for (int i = 0; i < initial && i < _strokeTarget.Count; i++)
                {
                    _strokeDisplayed.Add(_strokeTarget[i]);
                }
            }

            float delta = Mathf.Max(0f, _strokeTarget.Count - _strokeDisplayCount);
            // The rate finishes the remaining points in about one receive interval, e.g. 10
            // targets, 4 shown and interval 0.1 give 60 points per second.
            _strokeGrowPerSecond = delta / Mathf.Max(MinInterval, _interval);
        }

        public void StopField(string id, ScratchpadDataKey key)
        {
            // Matches on element and key across all pages, unlike FindField, which also compares
            // the page. Iterating backwards keeps the indices valid while removing.
            for (int i = _fields.Count - 1; i >= 0; i--)
            {
                FieldTrack track = _fields[i];
                if (track.Key == key && track.Id == id)
                {
                    _fields.RemoveAt(i);
                }
            }
        }

        public void StopElement(string id)
        {
            for (int i = _fields.Count - 1; i >= 0; i--)
            {
                // Removes every field of the element on any key or page, then its stroke if that
                // stroke is active.
                if (_fields[i].Id == id) _fields.RemoveAt(i);
            }
            if (_strokeActive && _strokeId == id)
            {
                StopStroke();
            }
        }

        public void StopStroke()
        {
            _strokeActive = false;
            _strokeId = null;
            _strokeDisplayed.Clear();
            _strokeTarget.Clear();
            _strokeApply.Clear();
            _strokeDisplayCount = 0f;
            _strokeGrowPerSecond = 0f;
        }

        public void Clear()
        {
            _fields.Clear();
            StopStroke();
            // Resetting the time makes the next NoteReceive only record a timestamp, and the
            // interval returns to 100 ms.
            _lastReceiveTime = -1f;
            _interval = DefaultInterval;
        }

        public void Tick(ScratchpadSheet sheet, float dt)
        {
            if (sheet == null || dt <= 0f) return;

            // Easing uses 70% of the receive interval, with a floor of 40 ms.
            float motionInterval = Mathf.Max(MinInterval, _interval * 0.7f);
            // An exponential factor that doesn't depend on frame rate, e.g. a 0.07 s time constant
            // and dt 0.0167 give about 0.21 of the remaining distance per frame.
            float follow = 1f - Mathf.Exp(-dt / motionInterval);

            for (int i = 0; i < _fields.Count; i++)
            {
                ApplyField(sheet, _fields[i], follow);
            }

            if (_strokeActive)
            {
                ApplyStroke(sheet, dt, follow);
            }
        }

        private void ApplyField(ScratchpadSheet sheet, FieldTrack track, float follow)
        {
            if (track.IsColor)
            {
                Color next = Color.Lerp(track.Color, track.TargetColor, follow);
                // Stops writing once the step is too small to see and the value is already within
                // 0.004 of the target on every channel; the value is never snapped exactly.
                if (ColorsClose(next, track.Color) && ColorsClose(next, track.TargetColor))
                {
                    return;
                }

                track.Color = next;
                ScratchpadFieldCodec.Apply(sheet, new ScratchpadChange(
                    track.Key, track.Id, ScratchpadGateway.PackColor(track.Color),
                    0f, 0f, string.Empty, track.PageId), false);
                return;
            }

            // Rotation uses LerpAngle so it takes the shorter way round, e.g. from 350 to 10 it
            // passes through 360 instead of turning back through 180.
            float a = track.IsAngle
                ? Mathf.LerpAngle(track.A, track.TargetA, follow)
                : Mathf.Lerp(track.A, track.TargetA, follow);
            float b = Mathf.Lerp(track.B, track.TargetB, follow);

            // The sheet is only written while either component is still more than 0.01 from its
            // previous value or its target.
            if (Mathf.Abs(a - track.A) < 0.01f && Mathf.Abs(b - track.B) < 0.01f
                && Mathf.Abs(a - track.TargetA) < 0.01f && Mathf.Abs(b - track.TargetB) < 0.01f)
            {
                return;
            }

            track.A = a;
            track.B = b;
            ScratchpadFieldCodec.Apply(sheet, new ScratchpadChange(
                track.Key, track.Id, 0, track.A, track.B, string.Empty, track.PageId), false);
        }

        private void ApplyStroke(ScratchpadSheet sheet, float dt, float follow)
        {
            _strokeOrigin = Vector2.Lerp(_strokeOrigin, _strokeOriginTarget, follow);
            _strokeWidth = Mathf.Lerp(_strokeWidth, _strokeWidthTarget, follow);
            _strokeColor = Color.Lerp(_strokeColor, _strokeColorTarget, follow);

            // Grows, or shrinks if the target list got shorter, by at most the growth rate times
            // dt.
            float displayCount = Mathf.MoveTowards(
                _strokeDisplayCount,
                _strokeTarget.Count,
                _strokeGrowPerSecond * dt);

            bool changed = !Mathf.Approximately(displayCount, _strokeDisplayCount);
            _strokeDisplayCount = displayCount;
            int want = Mathf.Clamp(Mathf.CeilToInt(_strokeDisplayCount), 0, _strokeTarget.Count);
            while (_strokeDisplayed.Count < want)
            {
                // A new point starts as a copy of the current tip, or of the first target, and
                // then eases toward its own target, so the line extends from its end without
                // jumping.
                Vector2 append = _strokeDisplayed.Count > 0
                    ? _strokeDisplayed[_strokeDisplayed.Count - 1]
                    : _strokeTarget[0];
                _strokeDisplayed.Add(append);
                changed = true;
            }
            while (_strokeDisplayed.Count > want)
            {
                _strokeDisplayed.RemoveAt(_strokeDisplayed.Count - 1);
                changed = true;
            }

            // Only points with a matching target are eased; after the resize above both lists
            // cover the same range.
            int begin = Mathf.Min(_strokeDisplayed.Count, _strokeTarget.Count);
            changed = changed
                      || !ColorsClose(_strokeColor, _strokeColorTarget)
                      || (_strokeOrigin - _strokeOriginTarget).sqrMagnitude > 0.01f
                      || Mathf.Abs(_strokeWidth - _strokeWidthTarget) > 0.05f;

            for (int i = 0; i < begin; i++)
            {
                Vector2 next = Vector2.Lerp(_strokeDisplayed[i], _strokeTarget[i], follow);
                if ((next - _strokeDisplayed[i]).sqrMagnitude > 0.0001f)
                {
                    changed = true;
                }
                _strokeDisplayed[i] = next;
            }

            // Nothing is sent when no point, origin, width or color has moved enough and the last
            // sent list is already the same length.
            if (!changed && _strokeApply.Count == _strokeDisplayed.Count) return;

            _strokeApply.Clear();
            for (int i = 0; i < _strokeDisplayed.Count; i++)
            {
                _strokeApply.Add(_strokeDisplayed[i]);
            }

            // The sheet receives the eased origin, width and color along with the copied points.
            sheet.ApplySmoothedStroke(_strokeId, _strokeOrigin, _strokeWidth,
                _strokeColor, _strokeApply);
        }

        private static bool ColorsClose(Color a, Color b)
        {
            // Each channel must be within 0.004 of the other color, about one step on a 0-255
            // scale.
            return Mathf.Abs(a.r - b.r) < 0.004f
                   && Mathf.Abs(a.g - b.g) < 0.004f
                   && Mathf.Abs(a.b - b.b) < 0.004f
                   && Mathf.Abs(a.a - b.a) < 0.004f;
        }

        private FieldTrack FindField(string pageId, string id, ScratchpadDataKey key)
        {
            for (int i = 0; i < _fields.Count; i++)
            {
                FieldTrack track = _fields[i];
                if (track.Key == key && track.Id == id
                    && track.PageId == (pageId ?? string.Empty))
                {
                    return track;
                }
            }
            return null;
        }

        private static void ReadValue(in ScratchpadChange change, FieldTrack track, bool displayed)
        {
            // Color keys read the packed integer I, and all other keys read A and B; the kind
            // flags are refreshed on every call.
            bool color = IsColorKey(change.Key);
            bool angle = change.Key == ScratchpadDataKey.Rotation;
            track.IsColor = color;
            track.IsAngle = angle;

            if (color)
            {
                // displayed writes the current value that easing starts from, and otherwise the
                // target is written.
                Color value = ScratchpadGateway.UnpackColor(change.I);
                if (displayed)
                {
                    track.Color = value;
                }
                else
                {
                    track.TargetColor = value;
                }
                return;
            }

            if (displayed)
            {
                track.A = change.A;
                track.B = change.B;
            }
            else
            {
                track.TargetA = change.A;
                track.TargetB = change.B;
            }
        }

        private static bool IsColorKey(ScratchpadDataKey key)
        {
            return key == ScratchpadDataKey.Color
                   || key == ScratchpadDataKey.FillColor
                   || key == ScratchpadDataKey.StrokeColor
                   || key == ScratchpadDataKey.CanvasColor
                   || key == ScratchpadDataKey.CanvasBorderColor;
        }

        /// <summary>
        /// The target is copied, so later changes to the caller's list don't affect the smoothing.
        /// </summary>
        private static void CopyPoints(List<Vector2> source, List<Vector2> dest)
        {
            dest.Clear();
            if (source == null) return;
            for (int i = 0; i < source.Count; i++)
            {
                dest.Add(source[i]);
            }
        }

        /// <summary>
        /// Either the A and B pair or the Color pair is used, depending on IsColor; TargetB is also
        /// eased for keys that only use A.
        /// </summary>
        private sealed class FieldTrack
        {
            public string Id;
            public string PageId = string.Empty;
            public ScratchpadDataKey Key;
            public bool IsColor;
            public bool IsAngle;
            public float A;
            public float B;
            public float TargetA;
            public float TargetB;
            public Color Color;
            public Color TargetColor;
        }
    }
}
