/// <summary>
/// Three plant kinds numbered 0 to 2 in declaration order.
/// </summary>
public enum PlantType
{
    DC,
    FG,
    RM
}
