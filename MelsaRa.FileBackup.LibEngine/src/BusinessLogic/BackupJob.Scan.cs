/*
 * Finds the files of a job's source that no earlier backup set of the job already holds, and keeps
 * them on the job for a backup run to copy. ScanForChangedItems clears the last result, builds
 * keys from every set that GetAllBackups returns for this job, then walks EnumerateSourceFiles and
 * keeps each file whose key matches none. The count, length and completed flag are set only when
 * the walk ends uncancelled. GetAllBackups also refreshes BackupSetList as a side effect.
 */
using MelsaRa.FileBackup.LibEngine.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace MelsaRa.FileBackup.LibEngine.BusinessLogic
{
    /// <summary>
    /// The scan for changed files and the job's backup sets.
    /// </summary>
    public partial class BackupJob
    {
        [XmlIgnore]
        public long? ChangedFilesCount { get; private set; }
        [XmlIgnore]
        public long? ChangedFilesLength { get; private set; }
        [XmlIgnore]
        public bool IsScanForChangedItemsCompleted { get; private set; }
        /// <summary>
        /// The files the last completed scan found; the backup copies these.
        /// </summary>
        [XmlIgnore]
        public List<FileObject> ChangedFiles { get; private set; } = new List<FileObject>();
        [XmlIgnore]
        public List<BackupSet> BackupSetList { get; private set; } = new List<BackupSet>();

        /// <summary>
        /// Null counts mean "not scanned", which differs from a count of zero after a scan that
        /// found nothing.
        /// </summary>
        public void ResetChangedFiles()
        {
            ChangedFiles = new List<FileObject>();
            ChangedFilesCount = null;
            ChangedFilesLength = null;
            IsScanForChangedItemsCompleted = false;
        }

        /// <summary>
        /// This job's sets on the target, oldest first, from AppConfig.AllBackupSetsList.
        /// </summary>
        public List<BackupSet> GetAllBackups()
        {
            BackupSetList = AppConfig.AllBackupSetsList.GetBackupSets().Where(p => p.BackupJobID == ID).ToList();
            return BackupSetList;
        }

        /// <summary>
        /// Finds the files under the source (subfolders only with IncludeSubfolders) that are not
        /// excluded, belong to a selected file group when there are any, and are held by no earlier
        /// set with the same relative path, length and last write time. Each is reported through
        /// Worker as the UserState of ReportProgress; CancellationPending stops the scan before it
        /// completes.
        /// </summary>
        public void ScanForChangedItems()
        {
            ResetChangedFiles();
            // Keys compare ignoring case, so a file renamed only in letter case, with the same
            // length and time, still counts as backed up.
            var backedUp = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var backupSet in GetAllBackups())
            {
                foreach (var file in backupSet.Files)
                {
                    backedUp.Add(GetKey(file.RelativePath, file.Length, file.LastWriteTimeUtc));
                }
            }
            // Null turns the group filter off. An empty list here would instead reject every file,
            // because Any would always be false.
            var fileGroups = FileGroupIDs == null || FileGroupIDs.Count == 0 ? null
                : AppConfig.Settings.FileGroupObjects.Where(g => FileGroupIDs.Contains(g.ID)).ToList();
            var changedFiles = new List<FileObject>();
            foreach (var fileInfo in EnumerateSourceFiles())
            {
                // Cancellation is checked before each file. Returning skips the assignments at the
                // end, so ChangedFiles stays the empty list from ResetChangedFiles, the counts
                // stay null and the files already found are dropped.
                if (Worker != null && Worker.CancellationPending)
                {
                    return;
                }
                if (fileGroups != null && !fileGroups.Any(g => g.Contains(fileInfo.Name)))
                {
                    continue;
                }
                string relativePath = GetRelativePath(fileInfo.FullName);
                if (backedUp.Contains(GetKey(relativePath, fileInfo.Length, fileInfo.LastWriteTimeUtc)))
                {
                    continue;
                }
                var fileObject = new FileObject
                {
                    Name = fileInfo.Name,
                    Path = fileInfo.DirectoryName,
                    Length = fileInfo.Length,
                    LastWriteTimeUtc = fileInfo.LastWriteTimeUtc,
                    RelativePath = relativePath
                };
                changedFiles.Add(fileObject);
                // The percentage is always 0; the file itself travels in UserState.
                Worker?.ReportProgress(0, fileObject);
            }
            ChangedFiles = changedFiles;
            ChangedFilesCount = changedFiles.Count;
            ChangedFilesLength = changedFiles.Sum(f => f.Length);
            IsScanForChangedItemsCompleted = true;
        }

        private static string GetKey(string relativePath, long length, DateTime lastWriteTimeUtc)
        {
            // For "Docs\a.txt" with length 1024, the key is "Docs\a.txt|1024|" followed by the UTC
            // ticks. Converting to UTC first makes a local time and a UTC time for the same
            // instant give the same key.
            return relativePath + "|" + length + "|" + lastWriteTimeUtc.ToUniversalTime().Ticks;
        }

        private string GetRelativePath(string fullPath)
        {
            if (IsFile)
            {
                return System.IO.Path.GetFileName(fullPath);
            }
            // With Source "C:\Data" and "C:\Data\Docs\a.txt", Substring gives "\Docs\a.txt" and
            // the trim gives "Docs\a.txt". The result is the same whether or not Source ends with
            // a separator.
            return fullPath.Substring(Source.Length).TrimStart(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
        }

        private IEnumerable<FileInfo> EnumerateSourceFiles()
        {
            var excluded = AppConfig.Settings.ExcludedFileObjects;
            if (IsFile)
            {
                // A file job yields at most its one file, and nothing when that file is missing or
                // excluded.
                if (FileOperations.Exists(Source) && !excluded.IsExcluded(Source))
                {
                    yield return new FileInfo(Source);
                }
                yield break;
            }
            if (!FileOperations.DirectoryExists(Source))
            {
                yield break;
            }
            // Walks the tree with an explicit stack. Each folder yields its own files before any
            // of its subfolders.
            var folders = new Stack<DirectoryInfo>();
            folders.Push(new DirectoryInfo(Source));
            while (folders.Count > 0)
            {
                var folder = folders.Pop();
                // An excluded folder is skipped together with everything below it, because its
                // subfolders are never pushed.
                if (excluded.IsExcluded(folder.FullName))
                {
                    continue;
                }
                FileInfo[] files;
                DirectoryInfo[] subfolders;
                try
                {
                    files = folder.GetFiles();
                    // Without IncludeSubfolders, only the files directly in the source folder are
                    // yielded.
                    subfolders = IncludeSubfolders ? folder.GetDirectories() : new DirectoryInfo[0];
                }
                catch (Exception ex)
                {
                    // A folder that cannot be read is skipped.
                    Globals.Log?.Error("Scan: " + folder.FullName + ": " + ex.Message);
                    // An unreadable folder's subfolders are not pushed either, so its whole
                    // subtree is skipped.
                    continue;
                }
                foreach (var file in files.OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase))
                {
                    if (!excluded.IsExcluded(file.FullName))
                    {
                        yield return file;
                    }
                }
                // Pushing the subfolders in descending name order makes them pop in ascending
                // order, so the walk visits them alphabetically.
                foreach (var subfolder in subfolders.OrderByDescending(f => f.Name, StringComparer.OrdinalIgnoreCase))
                {
                    folders.Push(subfolder);
                }
            }
        }
    }
}
