/// <summary>
/// Four torque directions numbered 0 to 3, with Up first.
/// </summary>
public enum TorqueDirection
{
    Up, 
    Down,
    Left,
    Right
}
