/// <summary>
/// Four location kinds numbered 0 to 3, with Supplier as zero.
/// </summary>
public enum LocationType
{
    Supplier,
    EnterPort,
    ExitPort,
    ProductionPlant
}
