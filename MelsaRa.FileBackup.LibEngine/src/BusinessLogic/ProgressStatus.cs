using System;
using System.Collections.Generic;
using System.Linq;

namespace MelsaRa.FileBackup.LibEngine.BusinessLogic
{
    /// <summary>
    /// Where a backup or restore run stands: the current file, the results so far and the totals.
    /// </summary>
    public class ProgressStatus
    {
        public enum OperationType
        {
            Backup,
            Restore
        }

        public OperationType Operation { get; set; }
        public string SourcePath { get; set; } = "";
        public string SourceFileName { get; set; } = "";
        public long SourceFileLength { get; set; }
        public string BackupTargetPath { get; set; } = "";
        public string RestoreTargetPath { get; set; } = "";
        /// <summary>
        /// The run's target: the backup target or the restore folder.
        /// </summary>
        public string TargetPath { get; set; } = "";
        /// <summary>
        /// Holds every CopyResult.
        /// </summary>
        public Dictionary<FileObject.CopyResult, FileStats> Files { get; private set; }
        public FileStats TotalFiles { get; set; } = new FileStats();
        public TimeLog TimeLog { get; set; } = new TimeLog();
        public string LogFilename { get; set; }

        public ProgressStatus()
        {
            Files = Enum.GetValues(typeof(FileObject.CopyResult)).Cast<FileObject.CopyResult>().ToDictionary(r => r, r => new FileStats());
        }

        /// <summary>
        /// A copy that the run no longer changes, for another thread to show.
        /// </summary>
        public ProgressStatus Clone()
        {
            var status = (ProgressStatus)MemberwiseClone();
            status.Files = Files.ToDictionary(p => p.Key, p => p.Value.Clone());
            status.TotalFiles = TotalFiles.Clone();
            return status;
        }
    }

    /// <summary>
    /// Estimates the time left from the time spent so far.
    /// </summary>
    public class TimeLog
    {
        public DateTime StartTime { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// NaN while nothing is done yet or the percentage is not a number.
        /// </summary>
        public double GetEstimatedTimeLeftInSeconds(double percentDone)
        {
            if (double.IsNaN(percentDone) || double.IsInfinity(percentDone) || percentDone <= 0)
            {
                return double.NaN;
            }
            double elapsed = (DateTime.UtcNow - StartTime).TotalSeconds;
            return Math.Max(0, elapsed * (100.0 - Math.Min(percentDone, 100.0)) / percentDone);
        }
    }
}
