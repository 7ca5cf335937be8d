using MelsaRa.FileBackup.LibEngine.BusinessLogic;
using MelsaRa.FileBackup.LibEngine.Configuration;
using MelsaRa.FileBackup.LibEngine.Logic;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace MelsaRa.FileBackup.Tests
{
    public class EngineTests : IDisposable
    {
        private readonly TestEnvironment Env = new TestEnvironment();
        private readonly string Source;
        private readonly string Target;

        /// <summary>
        /// Sizes are 1, 2, 3 and 4 bytes; Skip is excluded, so a scan of all files comes to 1 + 2 +
        /// 4 = 7 bytes.
        /// </summary>
        public EngineTests()
        {
            Source = Path.Combine(Env.Root, "Source");
            Target = Path.Combine(Env.Root, "Target");
            Env.MakeFile(Path.Combine("Source", "a.txt"), "a");
            Env.MakeFile(Path.Combine("Source", "Sub", "b.pdf"), "bb");
            Env.MakeFile(Path.Combine("Source", "Skip", "c.txt"), "ccc");
            Env.MakeFile(Path.Combine("Source", "d.mp3"), "dddd");
            AppConfig.Settings.ExcludedFileObjects.Add(Path.Combine(Source, "Skip", "*"));
            AppConfig.UpdateTargetPath(Target);
        }

        public void Dispose() => Env.Dispose();

        private BackupJob AddJob(string source, BackupJob.Type type = BackupJob.Type.Folder)
        {
            var job = new BackupJob { ID = Guid.NewGuid(), Source = source, SourceType = type };
            AppConfig.Settings.BackupJobs.Add(job);
            return job;
        }

        private static List<string> Scan(BackupJob job)
        {
            job.ScanForChangedItems();
            Assert.True(job.IsScanForChangedItemsCompleted);
            // Sorted so the asserts do not depend on the order in which the scan finds files.
            return job.ChangedFiles.Select(f => f.RelativePath).OrderBy(p => p).ToList();
        }

        private static Engine Backup(params BackupJob[] jobs)
        {
            var engine = new Engine();
            engine.RunBackup(jobs).Wait();
            return engine;
        }

        [Fact]
        public void FirstScanHonoursSubfoldersExclusionsAndFileGroups()
        {
            var job = AddJob(Source);
            Assert.Equal(new[] { "a.txt", "d.mp3", Path.Combine("Sub", "b.pdf") }, Scan(job));
            Assert.Equal(3, job.ChangedFilesCount);
            Assert.Equal(7, job.ChangedFilesLength);

            // The test expects the default Office group to take .txt and .pdf but not .mp3.
            job.FileGroupIDs.Add(AppConfig.Settings.FileGroupObjects.Single(g => g.FileType == LibEngine.DataStructures.FileGroup.ContentType.Office).ID);
            Assert.Equal(new[] { "a.txt", Path.Combine("Sub", "b.pdf") }, Scan(job));

            job.IncludeSubfolders = false;
            Assert.Equal(new[] { "a.txt" }, Scan(job));

            // A File job gives the file name alone as its relative path.
            var fileJob = AddJob(Path.Combine(Source, "d.mp3"), BackupJob.Type.File);
            Assert.Equal(new[] { "d.mp3" }, Scan(fileJob));
        }

        [Fact]
        public void BackupCopiesTheScannedFilesAndTheNextScanOnlyFindsEditedOnes()
        {
            var job = AddJob(Source);
            var scanned = Scan(job);
            var engine = Backup(job);

            Assert.Equal(scanned.Count, engine.Status.Files[FileObject.CopyResult.Success].Count);
            Assert.Equal(7, engine.Status.Files[FileObject.CopyResult.Success].Length);
            Assert.NotNull(job.DateLastRun);
            var set = Assert.Single(job.GetAllBackups());
            // Files keep their relative paths inside the set; the + 1 skips the separator after
            // FilesPath.
            Assert.Equal(scanned, Directory.GetFiles(set.FilesPath, "*", SearchOption.AllDirectories).Select(f => f.Substring(set.FilesPath.Length + 1)).OrderBy(p => p));
            Assert.Empty(Scan(job));

            File.WriteAllText(Path.Combine(Source, "a.txt"), "edited");
            Assert.Equal(new[] { "a.txt" }, Scan(job));
            Backup(job);
            // The second run makes a new set; the first keeps the old content.
            Assert.Equal("a", File.ReadAllText(Path.Combine(set.FilesPath, "a.txt")));
            Assert.Equal(2, job.GetAllBackups().Count);
        }

        [Fact]
        public void SetsOfOneRunShareCreationTimeAndAreFoundAgainAfterReset()
        {
            var first = AddJob(Path.Combine(Source, "Sub"));
            var second = AddJob(Path.Combine(Source, "a.txt"), BackupJob.Type.File);
            Backup(first, second);
            // A folder not named like a run is not read, even when it holds a copy of a set.
            string copy = Path.Combine(Target, "Copy", "Set");
            Directory.CreateDirectory(copy);
            File.Copy(Path.Combine(first.GetAllBackups().Single().Path, BackupSet.IndexFilename), Path.Combine(copy, BackupSet.IndexFilename));

            // Reset makes the sets be read again from the target; only the two real sets come
            // back.
            AppConfig.AllBackupSetsList.Reset();
            var sets = first.GetAllBackups().Concat(second.GetAllBackups()).ToList();
            Assert.Equal(2, sets.Count);
            Assert.Equal(sets[0].CreationTime, sets[1].CreationTime);
            // The first job is Source\Sub, which holds only b.pdf.
            Assert.Equal(1, sets[0].FilesChanged.Count);
        }

        [Fact]
        public void RestoreCopiesOnlyEnabledFilesAndNeverOverwrites()
        {
            var job = AddJob(Source);
            Backup(job);
            var tree = FileObject.CreateRestoreTree(job.GetAllBackups());
            var source = tree.Children[0].Children[0];
            Assert.True(source.IsRoot);
            Assert.Equal(Source, source.FullPath);
            // a.txt, d.mp3 and the Sub folder; Skip is excluded.
            Assert.Equal(3, source.ChildrenCount);
            source.Children.Single(c => c.Name == "d.mp3").IsEnabled = false;
            Assert.Equal(2, source.ChildrenCountEnabled);

            string restoreFolder = Path.Combine(Env.Root, "Restore");
            // An existing file in the restore folder is kept and counted as FileAlreadyExists.
            Env.MakeFile(Path.Combine("Restore", "Source", "a.txt"), "mine");
            var engine = new Engine();
            engine.RunRestore(tree, restoreFolder).Wait();

            Assert.Equal(1, engine.Status.Files[FileObject.CopyResult.FileAlreadyExists].Count);
            // Only b.pdf is copied: a.txt exists already and d.mp3 is disabled.
            Assert.Equal(1, engine.Status.Files[FileObject.CopyResult.Success].Count);
            Assert.Equal("mine", File.ReadAllText(Path.Combine(restoreFolder, "Source", "a.txt")));
            Assert.Equal("bb", File.ReadAllText(Path.Combine(restoreFolder, "Source", "Sub", "b.pdf")));
            Assert.False(File.Exists(Path.Combine(restoreFolder, "Source", "d.mp3")));
        }

        [Fact]
        public void CancelledRunStopsCopying()
        {
            var job = AddJob(Source);
            var engine = new Engine();
            bool? cancelled = null;
            engine.ProgressCallback = status =>
            {
                if (status.Files[FileObject.CopyResult.Success].Count == 1)
                {
                    engine.Cancel();
                }
            };
            engine.FinishedCallback = c => cancelled = c;
            engine.RunBackup(new[] { job }).Wait();

            Assert.True(cancelled);
            // The run finds three files but copies one; a cancelled run leaves DateLastRun unset.
            Assert.Equal(3, engine.Status.TotalFiles.Count);
            Assert.Equal(1, engine.Status.Files[FileObject.CopyResult.Success].Count);
            Assert.Null(job.DateLastRun);
        }

        [Fact]
        public void RunLogListsEachFileWithItsResult()
        {
            var job = AddJob(Source);
            Scan(job);
            // Deleted between scan and backup: logged as FileWasDeleted with the full path as
            // text, not as Success.
            File.Delete(Path.Combine(Source, "d.mp3"));
            var engine = Backup(job);

            var entries = LogReader.GetLogEntries(engine.Status.LogFilename);
            Assert.Equal(2, entries.Count(e => e.Category == "Success"));
            Assert.Equal(Path.Combine(Source, "d.mp3"), Assert.Single(entries, e => e.Category == "FileWasDeleted").Text);
        }
    
        [Fact]
        public void ReadyMadeJobsAreHiddenWhenRemovedAndKeepTheirIdWhenAddedAgain()
        {
            var folders = new List<string> { Source, Path.Combine(Source, "Sub") };
            var added = BackupJobCollection.SetFolders(folders, true);
            Assert.Equal(folders, added.Select(j => j.Source));
            // Only new jobs are returned, so a second call with the same folders gives none.
            Assert.Empty(BackupJobCollection.SetFolders(folders, true));

            // Removing hides the jobs instead of deleting them.
            BackupJobCollection.SetFolders(folders, false);
            Assert.All(added, j => Assert.False(j.Visible));
            Assert.Equal(2, AppConfig.Settings.BackupJobs.Count);

            var again = BackupJobCollection.SetFolders(folders, true);
            // Adding again brings back the hidden jobs with their IDs, visible and enabled.
            Assert.Equal(added.Select(j => j.ID), again.Select(j => j.ID));
            Assert.All(again, j => Assert.True(j.Visible && j.Enabled));
        }
    }
}
