namespace BrabeMex.Scratchpad
{
    public enum ScratchpadColorTarget
    {
        Fill,
        Stroke,
        Canvas,
        CanvasBorder
    }
}
