/// <summary>
/// Ten property choices from position to color, numbered 0 to 9.
/// </summary>
public enum LeanProp
{
    position,
    localPosition,
    x,
    y,
    z,
    localX,
    localY,
    localZ,
    scale,
    color,
}
