/*
 * Defines the numeric keys and option enums for scratchpad data. ScratchpadDataKey names each
 * canvas, page and element property slot, and the other enums give element types, shape kinds and
 * text alignment choices.
 */
namespace BrabeMex.Scratchpad
{
    /// <summary>
    /// Every key has an explicit value, so reordering members keeps the numbers; 9, 13 to 19, 25 to
    /// 29, 39, 43 to 49 and 54 to 69 are unused.
    /// </summary>
    public enum ScratchpadDataKey
    {
        // Canvas-level (reserved)
        CanvasWidth = 0,
        CanvasHeight = 1,
        CanvasColor = 2,
        CanvasBorderColor = 3,
        CanvasAnchor = 4,
        CanvasLocked = 5,

        // Page management (reserved, per canvas)
        ActivePage = 6,
        PageCreate = 7,
        PageDelete = 8,

        // Element lifecycle (owned by the element prefab)
        Create = 10,
        Remove = 11,
        Layer = 12,

        // Common to every element
        Position = 20,
        Size = 21,
        Rotation = 22,
        Locked = 23,
        AuthoredSize = 24,

        // Text only
        Text = 30,
        Color = 31,
        AlignH = 32,
        AlignV = 33,
        Bold = 34,
        Italic = 35,
        Underline = 36,
        FontSize = 37,
        Strikethrough = 38,

        // Drawing and Line only
        LineStart = 40,
        LineEnd = 41,
        Thickness = 42,

        // Shape only
        ShapeKind = 50,
        FillColor = 51,
        StrokeColor = 52,
        StrokeWidth = 53,

        // Image only
        ImageId = 70,

        // Groups
        Members = 71,
        Parent  = 72,
        DraftMembers = 73,
        FlipHorizontal = 74,
        FlipVertical   = 75,
    }

    /// <summary>
    /// With no explicit values, Text is 0 and Stroke is 5, so inserting a member shifts later
    /// numbers.
    /// </summary>
    public enum ScratchpadElementType
    {
        Text,
        Drawing,
        Line,
        Shape,
        Image,
        Stroke
    }

    public enum ScratchpadShapeKind
    {
        Rectangle,
        Ellipse,
        Triangle
    }

    public enum ScratchpadTextAlignH
    {
        Left,
        Center,
        Right
    }

    public enum ScratchpadTextAlignV
    {
        Top,
        Middle,
        Bottom
    }
}
