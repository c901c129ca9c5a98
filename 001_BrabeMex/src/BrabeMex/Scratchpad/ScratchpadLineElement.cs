/*
 * Draws a straight line as an image rect centered between lineStart and lineEnd, rotated to their
 * angle, with a thickness of at least 2.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrabeMex.Scratchpad {
    public class ScratchpadLineElement : ScratchpadElementView {
        [SerializeField] private Image image;
        public override void Refresh() {
            ScratchpadElementData data = Data; if (data == null) return;
            ScratchpadPointerUtil.GetLineLayout(data.lineStart, data.lineEnd, out Vector2 center, out float length, out float angle);
            float thickness = Mathf.Max(data.thickness, 2f);
            // The negative raycast padding widens the clickable area to at least 48 units tall and
            // 12 units past each end. For example, a thickness of 8 gives 20 per side, so 8 + 40 =
            // 48.
            float vertical = Mathf.Max(0f, (48f - thickness) * 0.5f);
            ApplyCenteredRect(center, new Vector2(length, thickness), angle);
            image.color = data.color;
            image.raycastPadding = new Vector4(-12f, -vertical, -12f, -vertical);
        }
    }
}
