/// <summary>
/// Four edges numbered 0 to 3 in the order Top, Bottom, Left, Right.
/// </summary>
public enum Edge
{
    Top,
    Bottom,
    Left,
    Right
}
