/// <summary>
/// Four revenue kinds numbered 0 to 3, with Total last.
/// </summary>
public enum RevenueType
{
    Regular,
    Backorder,
    Lost,
    Total
}
