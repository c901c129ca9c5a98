/*
 * Shows a freehand stroke. Its rect is a 1x1, unrotated, unscaled anchor at the stroke's origin,
 * and ScratchpadStrokeGraphic draws the relative points around it. Raycasts are off, the pointer
 * and drag handlers do nothing and CanMoveAndResize is false, so the stroke takes no direct
 * interaction. ShowPreview draws points that are not yet in the data, without touching Data.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrabeMex.Scratchpad {
    public class ScratchpadStrokeElement : ScratchpadElementView {
        [SerializeField] private ScratchpadStrokeGraphic graphic;
        [SerializeField] private Image hitArea;

        public override bool CanMoveAndResize { get { return false; } }

        public void ShowPreview(Vector2 origin, System.Collections.Generic.IReadOnlyList<Vector2> points, float width, Color color) {
            ApplyStrokeRect(origin); graphic?.SetStroke(points, width, color);
        }

        public override void Refresh() {
            ScratchpadElementData data = Data; if (data == null) return;
            ApplyStrokeRect(data.position);
            // Raycasts are turned off so pointer events pass through the stroke to whatever lies
            // beneath.
            if (graphic != null) { graphic.raycastTarget = false; graphic.SetStroke(data.relativePoints, data.thickness, data.color); }
            if (hitArea != null) { hitArea.raycastTarget = false; hitArea.color = new Color(1f, 1f, 1f, 0f); }
        }

        /// <summary>
        /// ApplyStrokeRectIdentity runs after ApplyCenteredRect and overrides the size, rotation
        /// and scale it set, leaving only the position.
        /// </summary>
        private void ApplyStrokeRect(Vector2 origin) { ApplyCenteredRect(origin, Vector2.one, 0f); ApplyStrokeRectIdentity(); }
        private void ApplyStrokeRectIdentity() {
            Rect.sizeDelta = Vector2.one; Rect.localRotation = Quaternion.identity; Rect.localScale = Vector3.one;
        }

        /// <summary>
        /// Empty overrides replace the base view's click and drag handling, so the stroke does not
        /// react to those events.
        /// </summary>
        public override void OnPointerClick(PointerEventData eventData) { }
        public override void OnBeginDrag(PointerEventData eventData) { }
        public override void OnDrag(PointerEventData eventData) { }
        public override void OnEndDrag(PointerEventData eventData) { }
    }
}
