/// <summary>
/// Four extinguisher kinds numbered 0 to 3, with DryPowder as zero.
/// </summary>
public enum ExtinguisherType
{
    DryPowder,
    Water,
    Foam,
    C02
}
