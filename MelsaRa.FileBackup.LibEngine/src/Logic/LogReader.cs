using MelsaRa.FileBackup.LibEngine.Messaging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace MelsaRa.FileBackup.LibEngine.Logic
{
    public class LogEntry
    {
        public DateTime Time { get; set; }
        public string Category { get; set; }
        public string Text { get; set; }
    }

    public static class LogReader
    {
        /// <summary>
        /// Reads a log written by Logger. A missing file gives an empty list; a line in another
        /// format is kept as text only.
        /// </summary>
        public static List<LogEntry> GetLogEntries(string filename)
        {
            var entries = new List<LogEntry>();
            if (!FileOperations.Exists(filename))
            {
                return entries;
            }
            // FileShare.ReadWrite lets the log be read while another writer still has it open.
            using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // At most three parts, so a separator inside the text stays in Text.
                    string[] parts = line.Split(new[] { Logger.Separator }, 3);
                    DateTime time;
                    // The time must match Logger.TimeFormat exactly in the invariant culture.
                    // Otherwise the whole line is kept as text.
                    if (parts.Length == 3 && DateTime.TryParseExact(parts[0], Logger.TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                    {
                        entries.Add(new LogEntry { Time = time, Category = parts[1], Text = parts[2] });
                    }
                    else if (line.Length > 0)
                    {
                        entries.Add(new LogEntry { Category = "", Text = line });
                    }
                }
            }
            return entries;
        }
    }
}
