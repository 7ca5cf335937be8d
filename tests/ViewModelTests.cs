/*
 * Tests the WinApp view models against engine data. It covers a job's background scan for changed
 * files and cancelling that scan, file-extension normalisation, progress text, totals of a root
 * backup set, the tri-state enable flag of folder rows and row sort order. xUnit builds the class
 * anew for each test, so each test gets a fresh TestEnvironment, disposed afterwards. Culture is
 * set to invariant so the formatted numbers match.
 */
using MelsaRa.FileBackup.LibEngine.BusinessLogic;
using MelsaRa.FileBackup.LibEngine.Configuration;
using MelsaRa.FileBackup.LibEngine.DataStructures;
using MelsaRa.FileBackup.WinApp;
using MelsaRa.FileBackup.WinApp.UIElements.Controls;
using MelsaRa.FileBackup.WinApp.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace MelsaRa.FileBackup.Tests
{
    public class ViewModelTests : IDisposable
    {
        /// <summary>
        /// Provides the temporary Root folder in which MakeFile creates the scan's source files.
        /// </summary>
        private readonly TestEnvironment Env = new TestEnvironment();

        public ViewModelTests()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // The progress texts compared below are English, formatted with invariant number
            // grouping.
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
        }

        public void Dispose() => Env.Dispose();

        /// <summary>
        /// Creates two files of 1 and 2 bytes, which the scan test expects as count 2 and length 3.
        /// The job is also added to AppConfig.Settings because the cancel test reads Enabled back
        /// from there.
        /// </summary>
        private BackupJobViewModel MakeJobViewModel()
        {
            Env.MakeFile(Path.Combine("Source", "a.txt"), "a");
            Env.MakeFile(Path.Combine("Source", "Sub", "b.txt"), "bb");
            var job = new BackupJob { ID = Guid.NewGuid(), Source = Path.Combine(Env.Root, "Source") };
            AppConfig.Settings.BackupJobs.Add(job);
            return new BackupJobViewModel(job);
        }

        private static void WaitForScanEnd(BackupJobViewModel vm, ManualResetEventSlim ended)
        {
            // Fails after 20 seconds instead of hanging if the scan never reports its end. It then
            // pauses briefly before checking the flag.
            Assert.True(ended.Wait(TimeSpan.FromSeconds(20)));
            Thread.Sleep(100);
            Assert.False(vm.IsScanRunning);
        }

        /// <summary>
        /// The handler must be attached before ScanForChangedFiles is called, so neither transition
        /// is missed. A true IsScanRunning runs onStart, and a false one sets the event.
        /// </summary>
        private static ManualResetEventSlim WhenScanEnds(BackupJobViewModel vm, Action onStart = null)
        {
            var ended = new ManualResetEventSlim();
            vm.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(BackupJobViewModel.IsScanRunning))
                {
                    if (vm.IsScanRunning)
                        onStart?.Invoke();
                    else
                        ended.Set();
                }
            };
            return ended;
        }

        [Fact]
        public void ScanForChangedFilesEndsWithTheFoldersCountAndSize()
        {
            var vm = MakeJobViewModel();
            var ended = WhenScanEnds(vm);
            vm.ScanForChangedFiles();
            WaitForScanEnd(vm, ended);
            Assert.Equal(2, vm.ChangedFilesCount);
            Assert.Equal(3, vm.ChangedFilesLength);
            Assert.False(vm.IsScanMissing);
        }

        [Fact]
        public void DisablingTheJobDuringAScanCancelsIt()
        {
            var vm = MakeJobViewModel();
            // Disabling the job the moment the scan starts cancels it. The scan is then not marked
            // completed, no count is published, and the job in the settings ends disabled.
            var ended = WhenScanEnds(vm, () => vm.IsEnabled = false);
            vm.ScanForChangedFiles();
            WaitForScanEnd(vm, ended);
            Assert.False(vm.BackupJob.IsScanForChangedItemsCompleted);
            Assert.Null(vm.ChangedFilesCount);
            Assert.False(AppConfig.Settings.BackupJobs.Single().Enabled);
        }

        [Fact]
        public void EulaTextIsTheResourceTheDialogAsksFor()
        {
            // The resource name joins the resource namespace with the file name held in the WinApp
            // resources. ProductVersion's assembly is the one searched.
            string name = "MelsaRa.FileBackup.WinApp.Resources.eula." + WinApp.Properties.Resources.EULA_File;
            using (var stream = typeof(ProductVersion).Assembly.GetManifestResourceStream(name))
            {
                Assert.NotNull(stream);
                // The text must contain bold markup, so the dialog receives formatted text.
                Assert.Contains("<b>", new StreamReader(stream).ReadToEnd());
            }
        }

        [Fact]
        public void FileExtensionsAreNormalisedOrDropped()
        {
            var vm = new FileGroupViewModel(new FileGroup());
            // Entries split on commas and line breaks, blanks are dropped, and each entry is
            // uppercased with duplicates removed. Here "jpg", "png" and "JPG" reduce to JPG and
            // PNG, shown comma-separated.
            vm.FileExtensions = "jpg, png\r\nJPG,,";
            Assert.Equal(new[] { "JPG", "PNG" }, vm.FileGroup.FileExtensions);
            Assert.Equal("JPG, PNG", vm.FileExtensions);
            // An entry with a dot makes the whole list null instead of dropping that one entry.
            vm.FileExtensions = "jpg\r\n.png";
            Assert.Null(vm.FileGroup.FileExtensions);
            // A semicolon is not a separator, so "jpg;.png" is rejected as well, and the text
            // becomes empty.
            vm.FileExtensions = "jpg;.png";
            Assert.Null(vm.FileGroup.FileExtensions);
            Assert.Equal("", vm.FileExtensions);
        }

        [Fact]
        public void ProgressStatusViewModelMatchesTheStatus()
        {
            // Of 10 files, 6 succeeded, 2 already existed, 1 was deleted and 1 was locked. The
            // locked file is given no length.
            var status = new ProgressStatus { TotalFiles = new FileStats { Count = 10, Length = 1000 } };
            status.Files[FileObject.CopyResult.Success].Count = 6;
            status.Files[FileObject.CopyResult.Success].Length = 600;
            status.Files[FileObject.CopyResult.FileAlreadyExists].Count = 2;
            status.Files[FileObject.CopyResult.FileAlreadyExists].Length = 200;
            status.Files[FileObject.CopyResult.FileWasDeleted].Count = 1;
            status.Files[FileObject.CopyResult.FileWasDeleted].Length = 100;
            status.Files[FileObject.CopyResult.FileIsLocked].Count = 1;
            var vm = new ProgressStatusVM(status);

            // FilesCount is 6 + 2 + 1 = 9, which leaves the locked file out, so 10 − 9 = 1 item
            // remains. The remaining length is 1000 − 600 − 200 − 100 = 100.
            Assert.Equal(9, vm.FilesCount);
            Assert.Equal(1, vm.ItemsRemainingCount);
            Assert.Equal(100, vm.ItemsRemainingLength);
            Assert.Equal("6 files (600 B) of 10 files (1,000 B) were backed up.", vm.ProgressStatusText_Backup_Total);
            Assert.Equal("Not copied: 2 files (200 B) already existed, 1 files (100 B) were missing, 1 files were locked.", vm.ProgressStatusText_Backup_Failed_Summary);
            // The restore summary names only the files that already existed.
            Assert.Equal("Not restored: 2 files (200 B) already existed.", vm.ProgressStatusText_Restore_Failed_Summary);
            // A fresh status has no basis for an estimate and shows a dash.
            Assert.Equal("-", new ProgressStatusVM(new ProgressStatus()).EstimatedTimeLeft);
        }

        [Fact]
        public void InitAsRootTotalsTheSetsOfOneDate()
        {
            var jobs = new[] { "C:\\A", "C:\\B" }.Select(s => new BackupJob { ID = Guid.NewGuid(), Source = s }).ToList();
            AppConfig.Settings.BackupJobs.AddRange(jobs);
            var time = DateTime.Now;
            // Set i gets i + 1 files and 100 × (i + 1) bytes, so the totals are 1 + 2 = 3 files
            // and 100 + 200 = 300 bytes.
            var sets = jobs.Select((j, i) => new KeyValuePair<Guid, BackupSet>(j.ID, new BackupSet
            {
                BackupJobID = j.ID,
                CreationTime = time,
                FilesChanged = new FileStats { Count = i + 1, Length = 100 * (i + 1) }
            })).ToList();
            var root = new BackupSetViewModel(sets[0].Value, jobs[0]);
            root.InitAsRoot(sets);
            // Calling InitAsRoot a second time must not double the totals.
            root.InitAsRoot(sets);
            foreach (var set in sets)
                root.Children.Add(new BackupSetViewModel(set.Value, jobs[0]));

            Assert.True(root.IsRoot);
            Assert.Equal(3, root.FileCount);
            Assert.Equal(300, root.FileLength);
            Assert.Equal(2, root.BackupCount);
            // Each job's source appears once, separated by a newline.
            Assert.Equal("C:\\A\nC:\\B", root.BackupDescription);
        }

        private static FileObject Folder(string name, params FileObject[] children)
        {
            var folder = new FileObject { Name = name, Path = "/r", IsFolder = true };
            foreach (var child in children)
                folder.AddChild(child);
            return folder;
        }

        /// <summary>
        /// Each file is one byte long, so folders have a nonzero size.
        /// </summary>
        private static FileObject File(string name) => new FileObject { Name = name, Path = "/r", Length = 1 };

        [Fact]
        public void FolderRowIsEnabledWhenAllFilesAreMixedWhenSomeAndOffWhenNone()
        {
            var a = File("a");
            // Folder f holds file a and subfolder g with file b. Every file starts enabled, so the
            // row reads true.
            var folder = new FileObjectViewModel { FileObject = Folder("f", a, Folder("g", File("b"))) };
            Assert.True(folder.IsEnabled);
            a.IsEnabled = false;
            // With one file disabled the folder is mixed, which shows as null.
            Assert.Null(folder.IsEnabled);
            // Setting the folder row cascades to every file below it, leaving no enabled children.
            // Setting it true again re-enables a.
            folder.IsEnabled = false;
            Assert.False(folder.IsEnabled);
            Assert.Equal(0, folder.FileObject.ChildrenCountEnabled);
            folder.IsEnabled = true;
            Assert.True(a.IsEnabled);
            // The go-parent row has no enable state of its own.
            Assert.Null(new FileObjectViewModel { FileObject = new FileObject(), IsSpecialGoParent = true }.IsEnabled);
        }

        [Fact]
        public void ComparerPutsGoParentFirstAndFoldersBeforeFiles()
        {
            var up = new FileObjectViewModel { FileObject = new FileObject { Name = "..", IsFolder = true }, IsSpecialGoParent = true };
            var folder = new FileObjectViewModel { FileObject = Folder("z") };
            var fileA = new FileObjectViewModel { FileObject = File("a") };
            var fileB = new FileObjectViewModel { FileObject = File("b") };
            var items = new[] { fileB, folder, up, fileA };

            // Ascending order puts the go-parent row first, then folders, then files by name.
            var ascending = items.OrderBy(p => p, new FileObjectVMComparer(ListSortDirection.Ascending, "FullPath")).ToList();
            Assert.Equal(new[] { up, folder, fileA, fileB }, ascending);
            // Descending order keeps the go-parent row first but reverses the rest, so files come
            // in reverse name order before the folder.
            var descending = items.OrderBy(p => p, new FileObjectVMComparer(ListSortDirection.Descending, "FullPath")).ToList();
            Assert.Equal(new[] { up, fileB, fileA, folder }, descending);
        }
    }
}
