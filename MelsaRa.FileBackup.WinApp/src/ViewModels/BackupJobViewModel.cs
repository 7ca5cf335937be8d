/*
 * Wraps one BackupJob so a WPF view can bind to it: most properties forward to the job and raise
 * change notifications, and IsEnabled also saves the configuration. It can run the job's scan for
 * changed items on a BackgroundWorker. While that scan runs, ChangedFilesCount and
 * ChangedFilesLength return running totals built from progress reports. Those reports raise
 * notifications at most about every 100 ms, and a final notification on completion switches both
 * getters back to the values stored on the job.
 */
using MelsaRa.FileBackup.LibEngine.BusinessLogic;
using MelsaRa.FileBackup.LibEngine.Configuration;
using MelsaRa.FileBackup.LibEngine.Support;
using MelsaRa.Shared.LibUI.MicroMVVM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace MelsaRa.FileBackup.WinApp.ViewModels
{
    public class BackupJobViewModel : ObservableObject, ICloneable
    {
        public BackupJob BackupJob { get; set; }

        public string Comment
        {
            get
            {
                return BackupJob.Comment;
            }
            set
            {
                if (value != BackupJob.Comment)
                {
                    BackupJob.Comment = value;
                    RaisePropertyChanged("Comment");
                }
            }
        }

        public string CommentTruncated
        {
            get
            {
                // Passes 80 to the Truncate extension to give a shortened form of Comment for
                // display.
                return BackupJob.Comment.Truncate(80);
            }
        }

        public bool IsEnabled
        {
            get
            {
                return BackupJob.Enabled;
            }
            set
            {
                if (BackupJob.Enabled != value)
                {
                    BackupJob.Enabled = value;
                    RaisePropertyChanged("IsEnabled");
                    // The configuration is saved before any scan is started or cancelled, so the
                    // new flag is persisted even if the scan work fails.
                    AppConfig.Save(showErrorMessage: true);

                    // The else branch is reached on enabling and also on disabling when no scan is
                    // running; in both cases a job without a completed scan is reset and scanned
                    // again.
                    if (!BackupJob.Enabled && IsScanRunning)
                    {
                        CancelScan();
                    }
                    else if (IsScanMissing)
                    {
                        ResetChangedFiles();
                        ScanForChangedFiles();
                    }
                }
            }
        }

        public bool IncludeSubfolders
        {
            get
            {
                return BackupJob.IncludeSubfolders;
            }
            set
            {
                if (BackupJob.IncludeSubfolders != value)
                {
                    BackupJob.IncludeSubfolders = value;
                    RaisePropertyChanged("IncludeSubfolders");
                }
            }
        }

        public string Source
        {
            get
            {
                return BackupJob.Source;
            }
            set
            {
                if (value != BackupJob.Source)
                {
                    BackupJob.Source = value;
                    RaisePropertyChanged("Source");
                }
            }
        }

        public string TargetPath
        {
            get
            {
                return BackupJob.TargetPath;
            }
            set
            {
                if (value != BackupJob.TargetPath)
                {
                    // Writes through Target.SetPath instead of assigning a property, while the
                    // getter reads BackupJob.TargetPath.
                    BackupJob.Target.SetPath(value);
                    RaisePropertyChanged("TargetPath");
                }
            }
        }

        public bool IsTargetFixed
        {
            get
            {
                // The null-conditional chain makes a missing target or drive compare unequal, so
                // all three drive-type flags are false in that case.
                return BackupJob.Target?.DiskDrive?.DriveType == DriveType.Fixed;
            }
        }

        public bool IsTargetNetwork
        {
            get
            {
                return BackupJob.Target?.DiskDrive?.DriveType == DriveType.Network;
            }
        }

        public bool IsTargetRemovable
        {
            get
            {
                return BackupJob.Target?.DiskDrive?.DriveType == DriveType.Removable;
            }
        }

        public BackupJob.Type SourceType
        {
            get
            {
                return BackupJob.SourceType;
            }
        }

        public List<Guid> FileGroupIDs
        {
            get
            {
                return BackupJob.FileGroupIDs;
            }
        }

        public bool IsFile
        {
            get
            {
                return BackupJob.IsFile;
            }
        }

        public bool IsFolder
        {
            get
            {
                return BackupJob.IsFolder;
            }
        }

        public long? ChangedFilesCount
        {
            get
            {
                // During a scan the job's stored values are not read; the running totals fed by
                // ScanForChangedItems_ReportProgress are returned instead.
                if (!IsScanRunning)
                {
                    return BackupJob.ChangedFilesCount;
                }
                return ScanRunning_ChangedFilesCount;
            }
        }

        public long? ChangedFilesLength
        {
            get
            {
                if (!IsScanRunning)
                {
                    return BackupJob.ChangedFilesLength;
                }
                return ScanRunning_ChangedFilesLength;
            }
        }

        /// <summary>
        /// Running totals for the scan in progress, set to 0 when DoWork starts and increased once
        /// per progress report that carries a FileObject.
        /// </summary>
        private long? ScanRunning_ChangedFilesCount;

        private long? ScanRunning_ChangedFilesLength;

        private bool _IsScanRunning;

        public bool IsScanRunning
        {
            get
            {
                return _IsScanRunning;
            }
            set
            {
                if (_IsScanRunning != value)
                {
                    _IsScanRunning = value;
                    RaisePropertyChanged("IsScanRunning");
                }
            }
        }

        public bool IsScanMissing
        {
            get
            {
                // A null job counts as not scanned, so callers such as the IsEnabled setter treat
                // it as needing a scan.
                if (BackupJob == null || !BackupJob.IsScanForChangedItemsCompleted)
                {
                    return true;
                }
                return false;
            }
        }

        public void ResetChangedFiles()
        {
            // Both notifications follow the reset so bound views re-read the counts, which now
            // come from the job because IsScanRunning is false.
            BackupJob.ResetChangedFiles();
            IsScanRunning = false;
            RaisePropertyChanged("ChangedFilesLength");
            RaisePropertyChanged("ChangedFilesCount");
        }

        public void ScanForChangedFiles()
        {
            // A new worker is created on every call and replaces the field, so CancelScan only
            // reaches the most recent one.
            ScanForChangedItems_Worker = new BackgroundWorker();
            ScanForChangedItems_Worker.DoWork += new DoWorkEventHandler(ScanForChangedItems_DoWork);
            ScanForChangedItems_Worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ScanForChangedItems_RunWorkerCompleted);
            ScanForChangedItems_Worker.WorkerReportsProgress = true;
            ScanForChangedItems_Worker.ProgressChanged += new ProgressChangedEventHandler(ScanForChangedItems_ReportProgress);
            ScanForChangedItems_Worker.WorkerSupportsCancellation = true;
            ScanForChangedItems_Worker.RunWorkerAsync();
        }

        public void CancelScan()
        {
            // CancelAsync only requests cancellation; it does nothing if no scan was ever started.
            if (ScanForChangedItems_Worker != null)
            {
                ScanForChangedItems_Worker.CancelAsync();
            }
        }

        private BackgroundWorker ScanForChangedItems_Worker;

        /// <summary>
        /// Runs on a background thread; the catch-all lets execution always reach the line that
        /// clears IsScanRunning, even when the scan throws.
        /// </summary>
        private void ScanForChangedItems_DoWork(object sender, DoWorkEventArgs e)
        {
            ScanRunning_ChangedFilesCount = 0L;
            ScanRunning_ChangedFilesLength = 0L;
            IsScanRunning = true;
            try
            {
                // The job gets this worker before scanning, and the progress reports raised
                // through this worker reach ScanForChangedItems_ReportProgress.
                BackupJob.Worker = ScanForChangedItems_Worker;
                BackupJob.ScanForChangedItems();
            }
            catch
            {
            }

            IsScanRunning = false;
        }

        private void ScanForChangedItems_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // By now IsScanRunning is false, so these notifications make the views show the job's
            // stored results instead of the running totals.
            RaisePropertyChanged("ChangedFilesLength");
            RaisePropertyChanged("ChangedFilesCount");
        }

        /// <summary>
        /// Set when the view model is built, so a report arriving within 100 ms of construction
        /// updates the totals without notifying.
        /// </summary>
        private DateTime lastReportProgress = DateTime.UtcNow;

        /// <summary>
        /// Example: with lastReportProgress at t, a report at t+50 ms only adds to the totals; one
        /// at t+120 ms adds, notifies and moves lastReportProgress to t+120. Reports whose
        /// UserState is null are ignored.
        /// </summary>
        private void ScanForChangedItems_ReportProgress(object sender, ProgressChangedEventArgs e)
        {
            FileObject fileObject = (FileObject)e.UserState;
            if (fileObject != null)
            {
                ScanRunning_ChangedFilesCount = ScanRunning_ChangedFilesCount + 1;
                ScanRunning_ChangedFilesLength = ScanRunning_ChangedFilesLength + fileObject.Length;
                if ((DateTime.UtcNow - lastReportProgress).TotalMilliseconds > 100.0)
                {
                    lastReportProgress = DateTime.UtcNow;
                    RaisePropertyChanged("ChangedFilesLength");
                    RaisePropertyChanged("ChangedFilesCount");
                }
            }
        }

        public DateTime DateCreated
        {
            get
            {
                return BackupJob.DateCreated;
            }
        }

        public DateTime DateLastModified
        {
            get
            {
                return BackupJob.DateLastModified;
            }
        }

        public DateTime? DateLastRun
        {
            get
            {
                return BackupJob.DateLastRun;
            }
        }

        public BackupJobViewModel(BackupJob backupJob)
        {
            BackupJob = backupJob;
        }

        public BackupJobViewModel()
        {
            BackupJob = new BackupJob();
        }

        public string FileGroupType
        {
            get
            {
                // A null or empty ID list means the job covers all file groups.
                if (BackupJob.FileGroupIDs != null && BackupJob.FileGroupIDs.Count != 0)
                {
                    return MelsaRa.FileBackup.WinApp.Properties.Resources.FileGroupType_Selected;
                }
                return MelsaRa.FileBackup.WinApp.Properties.Resources.FileGroupType_All;
            }
        }

        public bool FilterMatch(string Filter)
        {
            // An empty or null filter matches every job; otherwise the filter must occur in
            // Source, ignoring case under the current culture.
            if (!string.IsNullOrEmpty(Filter) && Source.IndexOf(Filter, StringComparison.CurrentCultureIgnoreCase) < 0)
            {
                return false;
            }
            return true;
        }

        public object Clone()
        {
            // MemberwiseClone shares the worker and running totals with the original, but
            // BackupJob is replaced by its own clone so edits to the copy leave the original job
            // untouched.
            BackupJobViewModel backupJobVM = (BackupJobViewModel)MemberwiseClone();
            backupJobVM.BackupJob = BackupJob.Clone() as BackupJob;
            return backupJobVM;
        }
    }
}
