/// <summary>
/// Three production KPI kinds, with Production as zero.
/// </summary>
public enum ProductionKPIType 
{
    Production,
    COGS,
    Unit
}
