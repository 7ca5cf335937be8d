using System;

namespace MelsaRa.FileBackup.LibEngine.Support
{
    public static class PathEx
    {
        /// <summary>
        /// Cuts the middle of a path longer than maxLength, keeping its start and its last part:
        /// "C:\Users\Anna\Documents\Letters\2020\a.txt" may become "C:\Users\...\2020\a.txt".
        /// </summary>
        public static string PathShortener(string path, int maxLength)
        {
            const string ellipsis = "...";
            if (path == null || path.Length <= maxLength)
            {
                return path;
            }
            if (maxLength <= ellipsis.Length)
            {
                return path.Substring(path.Length - Math.Max(maxLength, 0));
            }
            int keep = maxLength - ellipsis.Length;
            int tail = keep - keep / 3;
            int head = keep - tail;
            return path.Substring(0, head) + ellipsis + path.Substring(path.Length - tail);
        }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// The first maxLength characters; null stays null.
        /// </summary>
        public static string Truncate(this string value, int maxLength)
        {
            if (value == null || value.Length <= maxLength)
            {
                return value;
            }
            return value.Substring(0, maxLength);
        }
    }
}
