/// <summary>
/// Two locomotion kinds: Teleport is 0 and Driven is 1.
/// </summary>
public enum LocomotionType
{
    Teleport,
    Driven
}
