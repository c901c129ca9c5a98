/*
 * Formats a duration in seconds as zero-padded hours, minutes and seconds, using either colons or
 * h/m/s suffixes, with an optional two-digit fraction.
 */
using UnityEngine;

namespace BrabeMex.Misc
{
    public static class ClockUtil
    {
        public static string GetClock(float elapsed, bool colonDelimiter, bool useMilliseconds)
        {
            // This takes the first two fractional digits. Example: 3725.5 gives fraction 50,
            // seconds 5, minutes 2, hours 1, so "01:02:05.50", or "01h02m05.50s" without colons.
            var milliseconds = Mathf.FloorToInt((elapsed * 100) % 100);
            var seconds = Mathf.FloorToInt(elapsed % 60);
            var minutes = Mathf.FloorToInt(elapsed / 60 % 60);
            // Hours are not wrapped, so they can exceed two digits.
            var hours = Mathf.FloorToInt(elapsed / 60 / 60);

            var timeMilliseconds = milliseconds < 10 ? ".0" + milliseconds : "." + milliseconds;
            var timeSeconds = seconds >= 10 ? seconds.ToString() : "0" + seconds;
            var timeMinutes = minutes >= 10 ? minutes.ToString() : "0" + minutes;
            var timeHours = hours >= 10 ? hours.ToString() : "0" + hours;

            return $"{timeHours}{(colonDelimiter ? ":" : "h")}{timeMinutes}{(colonDelimiter ? ":" : "m")}{timeSeconds}{(useMilliseconds ? timeMilliseconds : "")}{(colonDelimiter ? "" : "s")}";
        }
    }
}
