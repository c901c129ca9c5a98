/*
 * Two stopwatch text layouts: colon-separated, or hours, minutes and seconds.
 */
namespace BrabeMex.Misc
{
    public enum StopwatchDisplayType
    {
        COLON_DELIMITER,
        HOUR_MIN_SEC
    }
}
