/*
 * Holds the serializable state of one scratchpad page, with its size in grid units, anchor,
 * colors, lock flag and element list, and looks up elements by id with linear scans. Create builds
 * a new page from a pixel size converted to units and gives it a fresh id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrabeMex.Scratchpad
{
    [Serializable]
    public class ScratchpadPageData
    {
        public const int DefaultAnchor = 4;

        public string id;
        public int widthUnits = 10;
        public int heightUnits = 10;
        public int anchorIndex = DefaultAnchor;
        public Color backgroundColor = Color.white;
        public Color borderColor = Color.black;
        public bool locked;
        public List<ScratchpadElementData> elements = new List<ScratchpadElementData>();

        /// <summary>
        /// Excluded from serialization, so after a load this is back to false.
        /// </summary>
        [NonSerialized]
        public bool idShared;
        public List<string> draftStrokeIds = new List<string>();

        public Vector2 PixelSize
        {
            // Recomputed from the stored units on every read rather than cached.
            get { return new Vector2(ScratchpadUi.PixelsFromUnits(widthUnits), ScratchpadUi.PixelsFromUnits(heightUnits)); }
        }

        public static ScratchpadPageData Create(Vector2 pixelSize, Color background, Color border)
        {
            // The "N" format yields 32 hex digits with no hyphens.
            return new ScratchpadPageData
            {
                id = Guid.NewGuid().ToString("N"),
                widthUnits = ScratchpadUi.UnitsFromPixels(pixelSize.x),
                heightUnits = ScratchpadUi.UnitsFromPixels(pixelSize.y),
                anchorIndex = DefaultAnchor,
                backgroundColor = background,
                borderColor = border
            };
        }

        public ScratchpadElementData Find(string elementId)
        {
            // A null or empty id or a null list returns null without scanning; null entries are
            // skipped, and with duplicate ids the first match wins.
            if (string.IsNullOrEmpty(elementId) || elements == null) return null;
            for (int i = 0; i < elements.Count; i++)
            {
                if (elements[i] != null && elements[i].id == elementId) return elements[i];
            }
            return null;
        }

        public int IndexOf(string elementId)
        {
            // Same rules as Find, but yields -1 instead of null.
            if (string.IsNullOrEmpty(elementId) || elements == null) return -1;
            for (int i = 0; i < elements.Count; i++)
            {
                if (elements[i] != null && elements[i].id == elementId) return i;
            }
            return -1;
        }
    }
}
