/// <summary>
/// Axis choices with None at 0, then positive X, Y and Z, then their negatives.
/// </summary>
public enum GestureAxis
{
    None,
    X,
    Y,
    Z,
    NegativeX,
    NegativeY,
    NegativeZ,
}
