/// <summary>
/// Three kinds numbered 0 to 2 in declaration order.
/// </summary>
public enum RMType
{
    RM1,
    RM2,
    RM3
}
