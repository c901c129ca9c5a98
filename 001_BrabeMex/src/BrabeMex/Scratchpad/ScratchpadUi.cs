/*
 * Holds shared snapping, sheet-size, stroke-width and colour constants for the scratchpad, plus
 * conversions between sheet sizes in pixels and whole units of SheetUnit pixels.
 */
namespace BrabeMex.Scratchpad
{
    using UnityEngine;

    public static class ScratchpadUi
    {
        public const float SnapThreshold = 16f;
        public const float SnapRotationStep = 15f;
        public const float SnapGuideThickness = 2f;

        public const float SheetKeepPad = 24f;
        public const float SheetUnit = 100f;
        public const int SheetUnitsMin = 4;       // 400
        public const int SheetUnitsMax = 20;      // 2000
        public const int SheetUnitsDefault = 10;  // 1000
        public const float DefaultSheetSize = 1000f;
        public const float BrushStrokeMin = 2f;
        public const float BrushStrokeMax = 30f;
        public const float DefaultBrushWidth = 8f;
        public const float LineStrokeMin = 2f;
        public const float LineStrokeMax = 30f;
        public const float ShapeStrokeMin = 0f;   // 0 = fill-only shape
        public const float ShapeStrokeMax = 30f;
        public const float DefaultImageMaxSide = 320f;

        /// <summary>
        /// Divides by SheetUnit, rounds to the nearest unit and clamps to 4..20: 1260 px gives
        /// 12.6, rounded to 13; 3000 px gives 30, clamped to 20.
        /// </summary>
        public static int UnitsFromPixels(float pixels)
            => Mathf.Clamp(Mathf.RoundToInt(pixels / SheetUnit), SheetUnitsMin, SheetUnitsMax);
        /// <summary>
        /// Clamps before multiplying, so results lie between 400 and 2000; 3 units becomes 4 and
        /// yields 400.
        /// </summary>
        public static float PixelsFromUnits(int units)
            => Mathf.Clamp(units, SheetUnitsMin, SheetUnitsMax) * SheetUnit;

        /// <summary>
        /// Colours are RGBA components in the 0..1 range.
        /// </summary>
        public static readonly Color ButtonBg = new(.349f, .373f, .847f, 1f);
        public static readonly Color ButtonBgAlt = new(.494f, .6f, .902f, 1f);
        public static readonly Color ButtonActive = new(.847f, .733f, 1f, 1f);
        public static readonly Color DefaultShapeFill = new(.7647059f, .7647059f, .7647059f, 1f);
        public static readonly Color SnapGuide = new(1f, .2f, .85f, 1f);
    }
}
