/*
 * Gives each test its own app-data folder under a unique temp directory, initializes the
 * configuration there, and can create files beneath it; disposal removes the folder. Parallel
 * tests are disabled since they would share the static AppDataFolder.
 */
using MelsaRa.FileBackup.LibEngine.Configuration;
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelsaRa.FileBackup.Tests
{
    /// <summary>
    /// Points the app-data folder at a fresh temp folder and starts from default settings; the
    /// folder is deleted at the end.
    /// </summary>
    public class TestEnvironment : IDisposable
    {
        public string Root { get; }

        public TestEnvironment()
        {
            Root = Path.Combine(Path.GetTempPath(), "fbtest-" + Guid.NewGuid().ToString("N"));
            // Set before Init so that Init works in the temp folder.
            AppConfig.AppDataFolder = Path.Combine(Root, "AppData");
            Directory.CreateDirectory(Root);
            Assert.True(AppConfig.Init());
        }

        public string MakeFile(string relativePath, string content = "data")
        {
            string path = Path.Combine(Root, relativePath);
            // Creates missing parents, so "a/b.txt" makes Root/a first.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        public void Dispose()
        {
            Globals.Log?.DeInitialize();
            // Delete failures are swallowed, so Dispose never throws.
            try
            {
                Directory.Delete(Root, true);
            }
            catch
            {
            }
        }
    }
}
