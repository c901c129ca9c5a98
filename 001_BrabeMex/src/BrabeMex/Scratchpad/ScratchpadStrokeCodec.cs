/*
 * Encodes a freehand stroke as a little-endian binary record: origin x and y, width, packed color,
 * point count, then x and y for each point. Every value takes 4 bytes, so the header is 20 bytes.
 * TryDeserialize reverses this with defaults, rejects short buffers, bad counts and truncated
 * data, and normalizes the first point to zero. ComputeBounds returns the box around a set of
 * strokes in sheet coordinates, padded by each stroke's half thickness.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace BrabeMex.Scratchpad {
    public static class ScratchpadStrokeCodec {
        public static byte[] Serialize(ScratchpadElementData stroke) {
            // A null stroke encodes as an empty black stroke with width 8 at the zero origin,
            // giving the 20-byte header with a count of 0.
            if (stroke == null) return Serialize(Vector2.zero, 8f, ScratchpadGateway.PackColor(Color.black), null);
            return Serialize(stroke.position, stroke.thickness,
                ScratchpadGateway.PackColor(stroke.color), stroke.relativePoints);
        }

        public static byte[] Serialize(Vector2 origin, float width, int packedColor,
            IReadOnlyList<Vector2> relativePoints) {
            using MemoryStream stream = new MemoryStream();
            using BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(origin.x);
            writer.Write(origin.y);
            writer.Write(width);
            writer.Write(packedColor);
            // A null point list is written as a count of 0, so the reader always finds a count
            // field.
            int count = relativePoints != null ? relativePoints.Count : 0;
            writer.Write(count);
            for (int i = 0; i < count; i++) {
                writer.Write(relativePoints[i].x);
                writer.Write(relativePoints[i].y);
            }
            return stream.ToArray();
        }

        public static bool TryDeserialize(byte[] bytes, out Vector2 origin, out float width, out int packedColor, out List<Vector2> relativePoints) {
            // Defaults are set before any check. On a false return, though, the out values may
            // still hold whatever was read before the failure.
            origin = Vector2.zero; width = 8f; packedColor = ScratchpadGateway.PackColor(Color.black);
            relativePoints = new List<Vector2>();
            // 20 bytes is the smallest valid record: three floats plus two ints, and no points.
            if (bytes == null || bytes.Length < 20) return false;
            try {
                using MemoryStream stream = new MemoryStream(bytes);
                using BinaryReader reader = new BinaryReader(stream);
                origin = new Vector2(reader.ReadSingle(), reader.ReadSingle()); width = reader.ReadSingle();
                packedColor = reader.ReadInt32(); int count = reader.ReadInt32();
                // Negative or huge counts are refused before allocating, so a corrupt count cannot
                // request an enormous list.
                if (count < 0 || count > 100000) return false;
                relativePoints = new List<Vector2>(count);
                // A buffer shorter than the count claims throws at the read; the catch below turns
                // that into false.
                for (int i = 0; i < count; i++) relativePoints.Add(new Vector2(reader.ReadSingle(), reader.ReadSingle()));
                // The first point is always (0,0), and an empty list becomes that single point, so
                // the graphic always has something to draw.
                if (relativePoints.Count == 0) relativePoints.Add(Vector2.zero);
                else relativePoints[0] = Vector2.zero;
                return true;
            }
            catch { return false; }
        }

        public static void ComputeBounds(IReadOnlyList<ScratchpadElementData> strokes, out Vector2 center, out Vector2 size) {
            center = Vector2.zero;
            // These defaults, a 64x64 box at the origin, are returned for null, empty or all-null
            // input.
            size = new Vector2(64f, 64f);
            if (strokes == null || strokes.Count == 0) return;

            float minX = float.PositiveInfinity;
            float minY = float.PositiveInfinity;
            float maxX = float.NegativeInfinity;
            float maxY = float.NegativeInfinity;
            for (int strokeIndex = 0; strokeIndex < strokes.Count; strokeIndex++) {
                ScratchpadElementData stroke = strokes[strokeIndex];
                if (stroke == null) continue;
                // The padding is half the thickness but at least 2, so thickness 8 pads by 4 and
                // thickness 1 pads by 2.
                float margin = Mathf.Max(2f, stroke.thickness * 0.5f);
                Vector2 strokeOrigin = stroke.position;
                List<Vector2> points = stroke.relativePoints;
                // A stroke without points is counted as a dot at its origin.
                if (points == null || points.Count == 0) {
                    minX = Mathf.Min(minX, strokeOrigin.x - margin);
                    minY = Mathf.Min(minY, strokeOrigin.y - margin);
                    maxX = Mathf.Max(maxX, strokeOrigin.x + margin);
                    maxY = Mathf.Max(maxY, strokeOrigin.y + margin);
                    continue;
                }
                for (int pointIndex = 0; pointIndex < points.Count; pointIndex++) {
                    // Points are relative, so each is shifted by the stroke's origin into sheet
                    // coordinates.
                    Vector2 point = strokeOrigin + points[pointIndex];
                    minX = Mathf.Min(minX, point.x - margin);
                    minY = Mathf.Min(minY, point.y - margin);
                    maxX = Mathf.Max(maxX, point.x + margin);
                    maxY = Mathf.Max(maxY, point.y + margin);
                }
            }
            // If every stroke was null, the minimum is still infinite and the defaults stand.
            if (!float.IsFinite(minX)) return;
            center = new Vector2((minX + maxX) * 0.5f, (minY + maxY) * 0.5f);
            // Each axis is at least 16. For example, a stroke at (10,10) with points (0,0) and
            // (30,0) and thickness 8 spans x 6..44 and y 6..14, giving center (25,10) and size
            // (38,16).
            size = new Vector2(Mathf.Max(16f, maxX - minX), Mathf.Max(16f, maxY - minY));
        }
    }
}
