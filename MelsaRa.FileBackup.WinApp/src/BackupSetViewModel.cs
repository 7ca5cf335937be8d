/*
 * Shapes a backup set for a tree grid, either as a child row for one set or as a root row that
 * groups the sets of one date. A row becomes root only through InitAsRoot, which sums file counts
 * and sizes and joins the source paths of the given sets. Root rows then report these totals and
 * their child count, while child rows read straight from their own BackupSet and job. Clone gives
 * a copy that has its own BackupSet.
 */
using MelsaRa.FileBackup.LibEngine.BusinessLogic;
using MelsaRa.FileBackup.LibEngine.DataStructures;
using MelsaRa.FileBackup.WinApp.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace MelsaRa.FileBackup.WinApp
{
    public class BackupSetViewModel : Common.Wpf.Data.TreeGridElement, ICloneable
    {
        public enum SetType
        {
            FirstBackup,
            IncrementalBackup,
            MostRecentBackup
        }

        public BackupSet BackupSet { get; set; }
        public SetType Type { get; set; }

        BackupJob SourceItem { get; set; }
        private string RootDescription = "";

        /// <summary>
        /// Totals summed in InitAsRoot and read only for a root row.
        /// </summary>
        private FileStats FilesTotal = new FileStats();

        public BackupSetViewModel(BackupSet backupSet, BackupJob sourceItem) : base()
        {
            BackupSet = backupSet;
            SourceItem = sourceItem;
        }

        public string Description
        {
            get
            {
                if (IsRoot)
                {
                    return RootDescription;
                }
                return SourceItem.SourcePath;
            }
        }

        public string BackupDescription { get; private set; }
        public string MachineName { get { return BackupSet.MachineName; } }
        public string UserName { get { return BackupSet.UserName; } }
        public string Source { get { return SourceItem.SourcePath; } }
        public static string Target { get { return BackupJob.TargetPath; } }
        /// <summary>
        /// Gives false, not null, when the job has no target or no drive info, since the
        /// null-conditional chain compares null with the enum value; the two properties below work
        /// the same way.
        /// </summary>
        public bool IsTargetFixed { get { return SourceItem.Target?.DiskDrive?.DriveType == DriveType.Fixed; } }
        public bool IsTargetNetwork { get { return SourceItem.Target?.DiskDrive?.DriveType == DriveType.Network; } }
        public bool IsTargetRemovable { get { return SourceItem.Target?.DiskDrive?.DriveType == DriveType.Removable; } }
        public string BackupSetTargetPath { get { return BackupSet.Path; } }
        public DateTime CreationTime { get { return BackupSet.CreationTime; } }
        public long FileCount { get { if (IsRoot) return FilesTotal.Count; else return BackupSet.FilesChanged.Count; } }
        public long FileLength { get { if (IsRoot) return FilesTotal.Length; else return BackupSet.FilesChanged.Length; } }
        public bool IsFile { get { return SourceItem.IsFile; } }
        public bool IsFolder { get { return SourceItem.IsFolder; } }
        /// <summary>
        /// Counts the tree's children, not the list passed to InitAsRoot; null for child rows.
        /// </summary>
        public long? BackupCount { get { if (IsRoot) return Children.Count; else return null; } }
        /// <summary>
        /// A row counts as root once InitAsRoot sets HasChildren; before that, every row reads as a
        /// child.
        /// </summary>
        public bool IsRoot { get { return HasChildren; } }

        public void InitAsRoot(List<KeyValuePair<Guid, BackupSet>> listOfBackupsOfDate)
        {
            if (listOfBackupsOfDate == null)
            {
                throw new ArgumentNullException(nameof(listOfBackupsOfDate));
            }

            HasChildren = true;

            // Totals and description start again from zero, so a second InitAsRoot call does not
            // double them.
            FilesTotal = new FileStats();
            // Format "f" gives the long date with short time in the current culture.
            RootDescription = BackupSet.CreationTime.ToString("f");
            BackupDescription = "";

            // Example: sets with 3 files of 100 bytes and 2 files of 50 bytes give 5 files and 150
            // bytes, and a description of the two source paths on two lines.
            foreach (var item in listOfBackupsOfDate)
            {
                FilesTotal.Count += item.Value.FilesChanged.Count;
                FilesTotal.Length += item.Value.FilesChanged.Length;

                if (BackupDescription.Length > 0)
                {
                    BackupDescription += "\n";
                }
                BackupDescription += item.Value.BackupJob.SourcePath;
            }
        }

        public object Clone()
        {
            // MemberwiseClone is shallow, so only BackupSet is replaced by its own clone;
            // SourceItem and FilesTotal stay shared with the original until InitAsRoot gives the
            // clone new totals.
            var item = (BackupSetViewModel)MemberwiseClone();
            item.BackupSet = BackupSet.Clone() as BackupSet;
            return item;
        }
    }
}
