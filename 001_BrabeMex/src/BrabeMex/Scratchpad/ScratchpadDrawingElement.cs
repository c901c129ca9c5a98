/*
 * Displays a drawing element by laying its rect out at a fixed base size and applying the current
 * data size as local scale, so a resize stretches the content instead of reflowing it.
 * CaptureAuthoredSize fixes that base size into data.authoredSize and locks it. Refresh derives
 * the base size by the same rule, then positions, rotates, scales and flips the rect.
 */
using UnityEngine;

namespace BrabeMex.Scratchpad {
    public class ScratchpadDrawingElement : ScratchpadElementView {
        [SerializeField] private UnityEngine.UI.Image hitArea;
        private Vector2 _baseSize;
        private bool _baseLocked;

        public void CaptureAuthoredSize() {
            ScratchpadElementData data = Data;
            if (data == null) return;
            // A stored authoredSize of at least 1x1 wins. Otherwise the base size comes from
            // data.size, clamped to 1 per axis, but only while the base is unlocked or degenerate.
            // Once a size is locked, later resizes leave it alone.
            if (HasAuthoredSize(data.authoredSize)) _baseSize = data.authoredSize;
            else if (!_baseLocked || _baseSize.x < 1f || _baseSize.y < 1f) _baseSize = new Vector2(Mathf.Max(1f, data.size.x), Mathf.Max(1f, data.size.y));
            data.authoredSize = _baseSize;
            _baseLocked = true;
            Refresh();
        }

        public override void Refresh() {
            ScratchpadElementData data = Data;
            if (data == null) return;
            if (HasAuthoredSize(data.authoredSize)) _baseSize = data.authoredSize;
            else if (!_baseLocked || _baseSize.x < 1f || _baseSize.y < 1f) _baseSize = new Vector2(Mathf.Max(1f, data.size.x), Mathf.Max(1f, data.size.y));
            ApplyCenteredRect(data.position, _baseSize, data.rotation);
            // The scale is the current size over the base size, negated per flipped axis. With a
            // 100x50 base, a 200x50 size and a horizontal flip, the scale is (-2, 1, 1).
            Rect.localScale = new Vector3(data.size.x / _baseSize.x * (data.flipHorizontal ? -1f : 1f), data.size.y / _baseSize.y * (data.flipVertical ? -1f : 1f), 1f);
            // The hit area stays raycastable but fully transparent, so it catches pointer input
            // without drawing anything.
            if (hitArea != null) { hitArea.raycastTarget = true; hitArea.color = new Color(1f, 1f, 1f, 0f); }
        }

        /// <summary>
        /// Sizes below 1 on either axis count as not yet authored; this also covers a default
        /// (0,0).
        /// </summary>
        private static bool HasAuthoredSize(Vector2 size) { return size.x >= 1f && size.y >= 1f; }
    }
}
