/*
 * Shape element that copies its sheet data onto a ScratchpadShapeGraphic on each Refresh and marks
 * the graphic's mesh and material for rebuild.
 */
using UnityEngine;

namespace BrabeMex.Scratchpad
{
    public class ScratchpadShapeElement : ScratchpadElementView
    {
        [SerializeField]
        private ScratchpadShapeGraphic graphic;

        public override void Refresh()
        {
            ScratchpadElementData data = Data;
            if (data == null)
            {
                return;
            }

            ApplyRect(data);
            graphic.Kind = data.shapeKind;
            graphic.FillColor = data.fillColor;
            graphic.StrokeColor = data.strokeColor;
            // The stored stroke width is doubled before drawing, so 3 becomes 6 units.
            graphic.StrokeWidth = data.strokeWidth * 2f;
            graphic.color = Color.white;
            graphic.raycastTarget = true;
            graphic.SetVerticesDirty();
            graphic.SetMaterialDirty();
        }
    }
}
