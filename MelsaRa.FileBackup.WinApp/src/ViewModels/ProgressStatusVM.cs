/*
 * Turns a ProgressStatus into display values for the backup and restore progress dialog. The
 * values are counts, byte totals, remaining items, an estimated time left and localized summary
 * texts. Every property is computed from the wrapped status each time it is read, and nothing is
 * cached. Files counted as processed come from three copy results: Success, FileAlreadyExists and
 * FileWasDeleted. FileIsLocked appears only in the backup failure summary.
 */
using MelsaRa.FileBackup.LibEngine.BusinessLogic;
using MelsaRa.FileBackup.LibUI.Support;
using MelsaRa.Shared.LibUI.MicroMVVM;

namespace MelsaRa.FileBackup.WinApp.ViewModels
{
    class ProgressStatusVM : ObservableObject
    {
        private ProgressStatus ProgressStatus { get; set; }
        public ProgressStatus.OperationType Operation => ProgressStatus.Operation;
        public string SourcePath => ProgressStatus.SourcePath;
        public string SourceFileName => ProgressStatus.SourceFileName;
        /// <summary>
        /// The progress percentage is computed in double arithmetic. For example, 250 of 1000 bytes
        /// gives 100.0*250/1000 = 25.0. A zero total yields NaN or Infinity instead of throwing.
        /// </summary>
        public string EstimatedTimeLeft => TimeLogConverter.GetTimeString(ProgressStatus.TimeLog.GetEstimatedTimeLeftInSeconds(100.0*FilesLength/TotalFilesLength));

        public string BackupTargetPath => ProgressStatus.BackupTargetPath;
        public string RestoreTargetPath => ProgressStatus.RestoreTargetPath;
        public string TargetPath => ProgressStatus.TargetPath;

        public long SourceFileLength => ProgressStatus.SourceFileLength;

        public string SourceFileNameAndLength
        {
            get
            {
                // An empty or null file name yields an empty string, so no file line is shown.
                if (SourceFileName != null && SourceFileName.Length > 0)
                {
                    return string.Format(Properties.Resources.ProgressDialog_Backup_SourceFile_Template, SourceFileName, LibUI.Logic.Converter.ConvertBytes(SourceFileLength));
                }

                return "";
            }
        }

        /// <summary>
        /// Bytes of Success, FileAlreadyExists and FileWasDeleted files are added together. Locked
        /// files are not added, so their bytes stay in ItemsRemainingLength.
        /// </summary>
        public long FilesLength => ProgressStatus.Files[FileObject.CopyResult.Success].Length + ProgressStatus.Files[FileObject.CopyResult.FileAlreadyExists].Length + ProgressStatus.Files[FileObject.CopyResult.FileWasDeleted].Length;

        public long FilesCount => ProgressStatus.Files[FileObject.CopyResult.Success].Count + ProgressStatus.Files[FileObject.CopyResult.FileAlreadyExists].Count + ProgressStatus.Files[FileObject.CopyResult.FileWasDeleted].Count;

        public long TotalFilesLength => ProgressStatus.TotalFiles.Length;
        public long TotalFilesCount => ProgressStatus.TotalFiles.Count;

        /// <summary>
        /// Only Success files count as copied here, unlike FilesLength, which also includes
        /// existing and deleted files. The copied count and size are compared against the totals.
        /// </summary>
        public string ProgressStatusText_Backup_Total => string.Format(Properties.Resources.ProgressDialog_Backup_Total_Template, LibUI.Logic.Converter.PrettyNumberConverter(ProgressStatus.Files[FileObject.CopyResult.Success].Count), LibUI.Logic.Converter.ConvertBytes(ProgressStatus.Files[FileObject.CopyResult.Success].Length), LibUI.Logic.Converter.PrettyNumberConverter(ProgressStatus.TotalFiles.Count), LibUI.Logic.Converter.ConvertBytes(ProgressStatus.TotalFiles.Length));

        public string ProgressStatusText_Backup_Failed_Summary
        {
            get
            {
                // Collects up to three messages in a fixed order: already existing, missing, then
                // locked. The locked message shows a count but no size.
                var FailedMessages = new System.Collections.Generic.List<string>();

                if (ProgressStatus.Files[FileObject.CopyResult.FileAlreadyExists].Count > 0)
                {
                    FailedMessages.Add(string.Format(Properties.Resources.ProgressDialog_AlreadyExistingFiles_Template, LibUI.Logic.Converter.PrettyNumberConverter(ProgressStatus.Files[FileObject.CopyResult.FileAlreadyExists].Count), LibUI.Logic.Converter.ConvertBytes(ProgressStatus.Files[FileObject.CopyResult.FileAlreadyExists].Length)));
                }
                if (ProgressStatus.Files[FileObject.CopyResult.FileWasDeleted].Count > 0)
                {
                    FailedMessages.Add(string.Format(Properties.Resources.ProgressDialog_MissingFiles_Template, LibUI.Logic.Converter.PrettyNumberConverter(ProgressStatus.Files[FileObject.CopyResult.FileWasDeleted].Count), LibUI.Logic.Converter.ConvertBytes(ProgressStatus.Files[FileObject.CopyResult.FileWasDeleted].Length)));
                }
                if (ProgressStatus.Files[FileObject.CopyResult.FileIsLocked].Count > 0)
                {
                    FailedMessages.Add(string.Format(Properties.Resources.ProgressDialog_LockedFiles_Template, LibUI.Logic.Converter.PrettyNumberConverter(ProgressStatus.Files[FileObject.CopyResult.FileIsLocked].Count)));
                }

                // A single message is wrapped in the summary template as is. Several are first
                // joined with a separator taken from resources. With no messages the result is an
                // empty string.
                if (FailedMessages.Count == 1)
                {
                    return string.Format(Properties.Resources.ProgressDialog_Backup_Failed_Summary_Template, FailedMessages[0]);
                }
                else if (FailedMessages.Count > 1)
                {
                    return string.Format(Properties.Resources.ProgressDialog_Backup_Failed_Summary_Template, string.Join(Properties.Resources.ProgressDialog_Backup_AlreadyExistingOrMissingFiles_Template, FailedMessages));
                }
                return "";
            }
        }

        public string ProgressStatusText_Restore_Total => string.Format(Properties.Resources.ProgressDialog_Restore_Total_Template, LibUI.Logic.Converter.PrettyNumberConverter(ProgressStatus.Files[FileObject.CopyResult.Success].Count), LibUI.Logic.Converter.ConvertBytes(ProgressStatus.Files[FileObject.CopyResult.Success].Length), LibUI.Logic.Converter.PrettyNumberConverter(ProgressStatus.TotalFiles.Count), LibUI.Logic.Converter.ConvertBytes(ProgressStatus.TotalFiles.Length));


        public string ProgressStatusText_Restore_Failed_Summary
        {
            get
            {
                var FailedMessages = new System.Collections.Generic.List<string>();

                // For a restore, only already-existing files are reported.
                if (ProgressStatus.Files[FileObject.CopyResult.FileAlreadyExists].Count > 0)
                {
                    FailedMessages.Add(string.Format(Properties.Resources.ProgressDialog_AlreadyExistingFiles_Template, LibUI.Logic.Converter.PrettyNumberConverter(ProgressStatus.Files[FileObject.CopyResult.FileAlreadyExists].Count), LibUI.Logic.Converter.ConvertBytes(ProgressStatus.Files[FileObject.CopyResult.FileAlreadyExists].Length)));
                }

                if (FailedMessages.Count == 1)
                {
                    return string.Format(Properties.Resources.ProgressDialog_Restore_Failed_Summary_Template, FailedMessages[0]);
                }
                else if (FailedMessages.Count > 1)
                {
                    return string.Format(Properties.Resources.ProgressDialog_Restore_Failed_Summary_Template, string.Join(Properties.Resources.ProgressDialog_Backup_AlreadyExistingOrMissingFiles_Template, FailedMessages));
                }
                return "";
            }
        }

        /// <summary>
        /// Example: 120 total files and 100 processed (success, existing or deleted) leave 20.
        /// Locked files count as remaining.
        /// </summary>
        public long ItemsRemainingCount => TotalFilesCount - FilesCount;
        public long ItemsRemainingLength => TotalFilesLength - FilesLength;

        public ProgressStatusVM(ProgressStatus progressStatus)
        {
            ProgressStatus = progressStatus;
        }
    }
}
