using System;

namespace MelsaRa.FileBackup.LibUI.Support
{
    public static class TimeLogConverter
    {
        /// <summary>
        /// "1 h 05 min", "3 min 07 s" or "12 s"; "-" while the time is not known (NaN, infinite or
        /// negative).
        /// </summary>
        public static string GetTimeString(double seconds)
        {
            if (double.IsNaN(seconds) || double.IsInfinity(seconds) || seconds < 0 || seconds > TimeSpan.MaxValue.TotalSeconds)
            {
                return "-";
            }
            TimeSpan time = TimeSpan.FromSeconds(Math.Round(seconds));
            if (time.TotalHours >= 1)
            {
                return string.Format("{0} h {1:00} min", (long)time.TotalHours, time.Minutes);
            }
            if (time.TotalMinutes >= 1)
            {
                return string.Format("{0} min {1:00} s", time.Minutes, time.Seconds);
            }
            return string.Format("{0} s", time.Seconds);
        }
    }
}
