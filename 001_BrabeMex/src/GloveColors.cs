/// <summary>
/// Four glove colors numbered 0 to 3, with Blue as zero.
/// </summary>
public enum GloveColors
{
    Blue,
    Black,
    Yellow,
    Purple
}
