/// <summary>
/// Six time periods from Day to AllTime, numbered 0 to 5.
/// </summary>
public enum TimePeriod 
{
    Day,
    Week,
    Month,
    Quarter,
    Year,
    AllTime
}
