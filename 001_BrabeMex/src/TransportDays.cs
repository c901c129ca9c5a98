/// <summary>
/// Three transport durations numbered 0 to 2, with ThreeDay first.
/// </summary>
public enum TransportDays 
{
    ThreeDay,
    SevenDay,
    TenToFifteenDay
}
