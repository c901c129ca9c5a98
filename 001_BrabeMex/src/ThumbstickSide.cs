/// <summary>
/// Two thumbstick sides: Left is 0 and Right is 1.
/// </summary>
public enum ThumbstickSide
{
    Left,
    Right
}
