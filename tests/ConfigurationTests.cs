using MelsaRa.FileBackup.LibEngine;
using MelsaRa.FileBackup.LibEngine.BusinessLogic;
using MelsaRa.FileBackup.LibEngine.Configuration;
using MelsaRa.FileBackup.LibEngine.DataStructures;
using MelsaRa.FileBackup.LibEngine.Logic;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace MelsaRa.FileBackup.Tests
{
    public class ConfigurationTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test has its own TestEnvironment.
        /// </summary>
        private readonly TestEnvironment Env = new TestEnvironment();

        public void Dispose() => Env.Dispose();

        [Fact]
        public void SettingsSurviveSaveAndInit()
        {
            var id = Guid.NewGuid();
            var groupId = AppConfig.Settings.FileGroupObjects[0].ID;
            AppConfig.Settings.BackupJobs.Add(new BackupJob { ID = id, Source = Env.Root, IncludeSubfolders = false, FileGroupIDs = { groupId } });
            string excluded = Path.Combine(Env.Root, "skip", "*");
            AppConfig.Settings.ExcludedFileObjects.Add(excluded);
            AppConfig.Settings.FileGroupObjects[1].FileExtensions.Add("XYZ");
            AppConfig.UpdateTargetPath(Path.Combine(Env.Root, "target"));
            int groups = AppConfig.Settings.FileGroupObjects.Count;

            // A fresh Settings object, so the asserts below can only pass on what Init reads back.
            AppConfig.Settings = new Settings();
            Assert.True(AppConfig.Init());

            var job = Assert.Single(AppConfig.Settings.BackupJobs);
            Assert.Equal(id, job.ID);
            Assert.Equal(Env.Root, job.Source);
            Assert.False(job.IncludeSubfolders);
            Assert.Equal(new[] { groupId }, job.FileGroupIDs);
            Assert.Contains(excluded, AppConfig.Settings.ExcludedFileObjects);
            Assert.Equal(groups, AppConfig.Settings.FileGroupObjects.Count);
            Assert.Contains("XYZ", AppConfig.Settings.FileGroupObjects[1].FileExtensions);
            Assert.Equal(Path.Combine(Env.Root, "target"), AppConfig.Settings.Target.Path);
        }

        [Fact]
        public void DefaultFileGroupsCoverEveryContentTypeInUpperCase()
        {
            var types = AppConfig.Settings.FileGroupObjects.Select(g => g.FileType).ToList();
            Assert.Equal(Enum.GetValues(typeof(FileGroup.ContentType)).Cast<FileGroup.ContentType>().Where(t => t != FileGroup.ContentType.None), types);
            // Extensions are kept upper case without a leading dot, e.g. "PDF", not ".pdf".
            Assert.All(AppConfig.Settings.FileGroupObjects.SelectMany(g => g.FileExtensions), e => Assert.Equal(e.ToUpperInvariant().TrimStart('.'), e));
        }

        [Fact]
        public void ExcludedFolderIsFoundByTheFolderOfItsStoredEntry()
        {
            string folder = Path.Combine(Env.Root, "Temp");
            var list = AppConfig.Settings.ExcludedFileObjects;
            Assert.False(list.Exists(folder));
            // Excluded folders are stored as the folder plus "*"; Exists takes the folder with or
            // without a trailing separator.
            list.Add(Path.Combine(folder, "*"));
            Assert.True(list.Exists(folder));
            Assert.True(list.Exists(folder + Path.DirectorySeparatorChar));
            // Matching goes by whole folder names: "Tem" is not found, and "Temporary" is not
            // inside "Temp".
            Assert.False(list.Exists(Path.Combine(Env.Root, "Tem")));
            Assert.True(list.IsExcluded(Path.Combine(folder, "a", "b.txt")));
            Assert.False(list.IsExcluded(Path.Combine(Env.Root, "Temporary", "b.txt")));
            list.Remove(Path.Combine(folder, "*"));
            Assert.False(list.Exists(folder));
        }

        [Fact]
        public void ResetExcludedFoldersBringsBackTheDefaults()
        {
            var defaults = AppConfig.Settings.ExcludedFileObjects.ToList();
            Assert.NotEmpty(defaults);
            // Changed first, so the reset must restore the defaults, not just keep them.
            AppConfig.Settings.ExcludedFileObjects.Clear();
            AppConfig.Settings.ExcludedFileObjects.Add(Path.Combine(Env.Root, "*"));
            AppConfig.ResetExcludedFolders();
            Assert.Equal(defaults, AppConfig.Settings.ExcludedFileObjects);
        }

        [Fact]
        public void SaveFailureReachesTheCallbackOnlyWhenAsked()
        {
            Exception reported = null;
            AppConfig.ErrorWhenSavingConfigCallback = ex => reported = ex;
            // A directory where the .tmp file would be written makes the save fail.
            Directory.CreateDirectory(AppConfig.SettingsFilename + ".tmp");
            try
            {
                // Without the flag a failed save is not reported; with it the callback gets the
                // exception.
                AppConfig.Save(false);
                Assert.Null(reported);
                AppConfig.Save(true);
                Assert.NotNull(reported);
            }
            finally
            {
                // The callback is static, so it is cleared for the tests that follow.
                AppConfig.ErrorWhenSavingConfigCallback = null;
            }
        }

        [Fact]
        public void LoggedLineComesBackWithTimeCategoryAndText()
        {
            var before = DateTime.Now.AddSeconds(-1);
            Globals.Log.Info("Started {0} version {1}", "App", "1.0");
            Globals.Log.Error("broken\nline");
            Globals.Log.DeInitialize();
            AppConfig.Settings.AppLogEnabled = false;
            // Written after DeInitialize with logging off, so it must not reach the file.
            Globals.Log.Debug("not written");

            var entries = LogReader.GetLogEntries(AppConfig.AppLogFilename);
            Assert.Equal(2, entries.Count);
            Assert.Equal("Info", entries[0].Category);
            Assert.Equal("Started App version 1.0", entries[0].Text);
            Assert.Equal("Error", entries[1].Category);
            // A newline inside a message is read back as a space.
            Assert.Equal("broken line", entries[1].Text);
            Assert.InRange(entries[0].Time, before, DateTime.Now.AddSeconds(1));
            Assert.Empty(LogReader.GetLogEntries(Path.Combine(Env.Root, "missing.log")));
        }

        [Fact]
        public void DiskDrivesOfOneDriveAreEqual()
        {
            var a = new DiskDrive(new DriveInfo(Path.GetPathRoot(Env.Root)));
            var b = new DiskDrive(FileOperations.GetDriveInfo(Env.Root));
            Assert.Equal(a, b);
            // Except compares by hash code and Equals, so both must agree for one drive.
            Assert.Empty(new[] { a }.Except(new[] { b }));
        }

        [Theory]
        [InlineData("")]
        [InlineData("relative\\folder")]
        public void IsPathValidRefusesEmptyAndRelativePaths(string path)
        {
            Assert.False(FileOperations.IsPathValid(path));
        }

        [Fact]
        public void IsPathValidAcceptsAnAbsolutePathThatDoesNotExistYet()
        {
            Assert.True(FileOperations.IsPathValid(Path.Combine(Env.Root, "not", "yet")));
        }
    }
}
