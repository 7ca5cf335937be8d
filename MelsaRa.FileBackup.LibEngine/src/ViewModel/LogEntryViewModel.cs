using MelsaRa.FileBackup.LibEngine.Logic;
using System;

namespace MelsaRa.FileBackup.LibEngine.ViewModel
{
    /// <summary>
    /// One row of the log grid.
    /// </summary>
    public class LogEntryViewModel
    {
        public LogEntry LogEntry { get; private set; }
        /// <summary>
        /// A default Time marks a line read without a time, and the grid shows an empty cell for
        /// it.
        /// </summary>
        public DateTime? Time => LogEntry.Time == default(DateTime) ? (DateTime?)null : LogEntry.Time;
        public string Category => LogEntry.Category;
        public string Text => LogEntry.Text;

        public LogEntryViewModel(LogEntry logEntry)
        {
            LogEntry = logEntry;
        }
    }
}
