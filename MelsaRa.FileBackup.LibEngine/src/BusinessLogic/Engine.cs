using MelsaRa.FileBackup.LibEngine.Configuration;
using MelsaRa.FileBackup.LibEngine.Messaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MelsaRa.FileBackup.LibEngine.BusinessLogic
{
    /// <summary>
    /// Runs a backup or a restore on a worker thread, one file at a time, and reports each step.
    /// A file present at the destination is never overwritten.
    /// </summary>
    public class Engine
    {
        private const int SharingViolation = 32;
        private const int LockViolation = 33;

        private readonly ManualResetEventSlim Running = new ManualResetEventSlim(true);
        private volatile bool CancelRequested;
        private Logger RunLog;

        /// <summary>
        /// Receives a copy of the status after each file, on the worker thread.
        /// </summary>
        public Action<ProgressStatus> ProgressCallback { get; set; }
        /// <summary>
        /// Receives whether the run was cancelled once it ends, on the worker thread.
        /// </summary>
        public Action<bool> FinishedCallback { get; set; }
        public ProgressStatus Status { get; private set; } = new ProgressStatus();

        public void Pause()
        {
            Running.Reset();
        }

        public void Continue()
        {
            Running.Set();
        }

        public void Cancel()
        {
            CancelRequested = true;
            Running.Set();
        }

        /// <summary>
        /// Copies the changed files of the given jobs to the configured target, as one set per job
        /// that all carry the same CreationTime. A job not yet scanned is scanned first.
        /// </summary>
        public Task RunBackup(IEnumerable<BackupJob> backupJobs)
        {
            var jobs = backupJobs.ToList();
            return Task.Run(() => Run(ProgressStatus.OperationType.Backup, BackupJob.TargetPath, () => Backup(jobs)));
        }

        /// <summary>
        /// Copies the enabled files of a restore tree into the folder, each below a folder named
        /// after its job's source.
        /// </summary>
        public Task RunRestore(FileObject restoreTree, string restoreFolder)
        {
            return Task.Run(() => Run(ProgressStatus.OperationType.Restore, restoreFolder, () => Restore(restoreTree, restoreFolder)));
        }

        private void Run(ProgressStatus.OperationType operation, string target, Action run)
        {
            DateTime now = DateTime.Now;
            Status = new ProgressStatus
            {
                Operation = operation,
                TargetPath = target,
                LogFilename = Path.Combine(AppConfig.LogFolder, operation + "_" + now.ToString("yyyyMMdd-HHmmss-fff") + ".log")
            };
            RunLog = new Logger(Status.LogFilename);
            RunLog.Info("{0} to {1}", operation, target);
            try
            {
                run();
            }
            catch (Exception ex)
            {
                RunLog.Error(ex.Message);
                Globals.Log?.Error(operation + ": " + ex.Message);
            }
            RunLog.Info("{0} {1}: {2} of {3} files", operation, CancelRequested ? "cancelled" : "finished", Status.Files[FileObject.CopyResult.Success].Count, Status.TotalFiles.Count);
            RunLog.DeInitialize();
            ProgressCallback?.Invoke(Status.Clone());
            FinishedCallback?.Invoke(CancelRequested);
        }

        private void Backup(List<BackupJob> jobs)
        {
            DateTime creationTime = DateTime.Now;
            foreach (var job in jobs.Where(j => !j.IsScanForChangedItemsCompleted))
            {
                job.Worker = null;
                job.ScanForChangedItems();
            }
            foreach (var file in jobs.SelectMany(j => j.ChangedFiles))
            {
                Status.TotalFiles.Add(file.Length);
            }
            ProgressCallback?.Invoke(Status.Clone());
            string runFolder = Path.Combine(BackupJob.TargetPath, BackupSet.GetFolderName(creationTime));
            foreach (var job in jobs)
            {
                if (CancelRequested)
                {
                    break;
                }
                if (job.ChangedFiles.Count == 0)
                {
                    continue;
                }
                var backupSet = new BackupSet
                {
                    CreationTime = creationTime,
                    BackupJobID = job.ID,
                    Source = job.Source,
                    SourceType = job.SourceType,
                    Path = Path.Combine(runFolder, job.ID.ToString("N"))
                };
                Status.BackupTargetPath = backupSet.Path;
                foreach (var file in job.ChangedFiles)
                {
                    if (!WaitUnlessCancelled())
                    {
                        break;
                    }
                    var copied = new BackupSetFile { RelativePath = file.RelativePath, Length = file.Length, LastWriteTimeUtc = file.LastWriteTimeUtc };
                    if (CopyFile(file.FullPath, Path.Combine(backupSet.FilesPath, file.RelativePath), file.Length, copied) == FileObject.CopyResult.Success)
                    {
                        backupSet.Files.Add(copied);
                        backupSet.FilesChanged.Add(copied.Length);
                    }
                }
                if (backupSet.Files.Count > 0)
                {
                    backupSet.WriteIndex();
                }
                if (!CancelRequested)
                {
                    job.DateLastRun = creationTime;
                    job.ResetChangedFiles();
                }
            }
            AppConfig.AllBackupSetsList.Reset();
            AppConfig.Save(false);
        }

        private void Restore(FileObject restoreTree, string restoreFolder)
        {
            Status.RestoreTargetPath = restoreFolder;
            var invalidChars = Path.GetInvalidFileNameChars();
            var files = new List<(FileObject File, BackupSet BackupSet, string Destination)>();
            foreach (var setNode in restoreTree.Children.Where(c => c.BackupSet != null))
            {
                foreach (var sourceNode in setNode.Children)
                {
                    // A folder's files go below a folder named like the source node; a file job's
                    // file goes straight into the restore folder.
                    string folder = sourceNode.IsFolder ? new string(sourceNode.Name.Where(c => !invalidChars.Contains(c)).ToArray()) : "";
                    foreach (var file in sourceNode.GetEnabledFiles())
                    {
                        files.Add((file, setNode.BackupSet, Path.Combine(restoreFolder, folder, file.RelativePath)));
                        Status.TotalFiles.Add(file.Length);
                    }
                }
            }
            ProgressCallback?.Invoke(Status.Clone());
            foreach (var item in files)
            {
                if (!WaitUnlessCancelled())
                {
                    break;
                }
                var restored = new BackupSetFile { LastWriteTimeUtc = item.File.LastWriteTimeUtc };
                CopyFile(Path.Combine(item.BackupSet.FilesPath, item.File.RelativePath), item.Destination, item.File.Length, restored);
            }
        }

        /// <summary>
        /// False once the run is cancelled; blocks while it is paused.
        /// </summary>
        private bool WaitUnlessCancelled()
        {
            Running.Wait();
            return !CancelRequested;
        }

        /// <summary>
        /// Copies one file without overwriting and counts and logs its result. The copy gets the
        /// length and last write time the source had when it was copied, which are written back
        /// into the file's entry.
        /// </summary>
        private FileObject.CopyResult CopyFile(string source, string destination, long length, BackupSetFile entry)
        {
            Status.SourcePath = Path.GetDirectoryName(source);
            Status.SourceFileName = Path.GetFileName(source);
            Status.SourceFileLength = length;
            FileObject.CopyResult result;
            try
            {
                if (!File.Exists(source))
                {
                    result = FileObject.CopyResult.FileWasDeleted;
                }
                else if (File.Exists(destination))
                {
                    result = FileObject.CopyResult.FileAlreadyExists;
                }
                else
                {
                    var sourceInfo = new FileInfo(source);
                    DateTime lastWriteTimeUtc = Status.Operation == ProgressStatus.OperationType.Backup ? sourceInfo.LastWriteTimeUtc : entry.LastWriteTimeUtc;
                    Directory.CreateDirectory(Path.GetDirectoryName(destination));
                    File.Copy(source, destination, false);
                    File.SetLastWriteTimeUtc(destination, lastWriteTimeUtc);
                    entry.Length = sourceInfo.Length;
                    entry.LastWriteTimeUtc = lastWriteTimeUtc;
                    length = sourceInfo.Length;
                    result = FileObject.CopyResult.Success;
                }
            }
            catch (IOException ex) when ((ex.HResult & 0xFFFF) == SharingViolation || (ex.HResult & 0xFFFF) == LockViolation)
            {
                result = FileObject.CopyResult.FileIsLocked;
            }
            catch (Exception ex)
            {
                RunLog.Error(source + ": " + ex.Message);
                result = FileObject.CopyResult.Error;
            }
            Status.Files[result].Add(length);
            RunLog.Write(result.ToString(), source);
            ProgressCallback?.Invoke(Status.Clone());
            return result;
        }
    }
}
