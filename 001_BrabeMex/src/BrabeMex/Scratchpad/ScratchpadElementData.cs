/*
 * Holds one serializable record per scratchpad element. Text, line, shape, image and stroke fields
 * sit side by side, and each view reads only the ones its type needs. Create gives a new element a
 * fresh id and a color suited to its type. JoinMembers and SplitMembers turn a list of member
 * stroke ids into a comma-separated string and back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrabeMex.Scratchpad {
    [Serializable]
    public class ScratchpadElementData {
        public string id;
        public ScratchpadElementType type;
        public Vector2 position, authoredSize;
        public float rotation;
        /// <summary>
        /// This is the default box size for new elements; image and drawing views read it as the
        /// current on-screen size.
        /// </summary>
        public Vector2 size = new Vector2(280f, 90f);
        public bool locked;
        public string text = string.Empty;
        public ScratchpadTextAlignH hortizontalAlignment;
        public ScratchpadTextAlignV verticalAlignment = ScratchpadTextAlignV.Middle;
        public bool bold, italicize, underline, strikethrough;
        public Color color = Color.black;
        public float fontSize = 8f;
        public float thickness = 8f;
        public Vector2 lineStart, lineEnd;
        public ScratchpadShapeKind shapeKind;
        public Color fillColor = ScratchpadUi.DefaultShapeFill;
        public Color strokeColor = Color.black;
        public float strokeWidth = 2f;
        public string imageId;
        public bool flipHorizontal;
        public bool flipVertical;
        public string parentId = string.Empty;
        public List<string> memberStrokeIds = new List<string>();
        public List<Vector2> relativePoints = new List<Vector2>();
        /// <summary>
        /// A stroke with a non-empty parentId belongs to a group and is not a top-level element.
        /// </summary>
        public bool IsChildStroke { get { return type == ScratchpadElementType.Stroke && !string.IsNullOrEmpty(parentId); } }

        public static ScratchpadElementData Create(ScratchpadElementType type) {
            // The "N" format yields 32 hex digits without hyphens. Images start white because the
            // image view uses this color as a tint on the sprite, so white leaves it unchanged.
            return new ScratchpadElementData { id = Guid.NewGuid().ToString("N"), type = type, color = type == ScratchpadElementType.Image ? Color.white : Color.black };
        }

        public static string JoinMembers(IReadOnlyList<string> ids) {
            if (ids == null || ids.Count == 0) return string.Empty;
            // The ids round-trip through SplitMembers only if none contains a comma. A null or
            // empty list gives an empty string.
            return string.Join(",", ids);
        }

        public static List<string> SplitMembers(string joined) {
            List<string> members = new List<string>();
            if (string.IsNullOrEmpty(joined)) return members;
            string[] parts = joined.Split(',');
            // Empty pieces are dropped, so "a,,b" and "a,b," both give [a, b], and null or ""
            // gives an empty list.
            for (int i = 0; i < parts.Length; i++) if (!string.IsNullOrEmpty(parts[i])) members.Add(parts[i]);
            return members;
        }
    }
}
