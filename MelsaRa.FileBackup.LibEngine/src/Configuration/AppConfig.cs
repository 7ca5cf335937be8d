using MelsaRa.FileBackup.LibEngine.BusinessLogic;
using MelsaRa.FileBackup.LibEngine.Messaging;
using System;
using System.IO;
using System.Xml.Serialization;

namespace MelsaRa.FileBackup.LibEngine.Configuration
{
    /// <summary>
    /// Loads and saves the settings as one XML file under the user's application data folder.
    /// </summary>
    public static class AppConfig
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Settings));

        /// <summary>
        /// Where the settings and the logs live; tests point it at a temp folder.
        /// </summary>
        public static string AppDataFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MelsaRa", "FileBackup");

        public static string SettingsFilename => Path.Combine(AppDataFolder, "Settings.xml");
        public static string LogFolder => Path.Combine(AppDataFolder, "Logs");
        public static string AppLogFilename => Path.Combine(LogFolder, "App.log");

        public static Settings Settings { get; set; } = Settings.CreateDefault();
        public static Action<Exception> ErrorWhenSavingConfigCallback { get; set; }

        /// <summary>
        /// The UI culture name; empty keeps the system's.
        /// </summary>
        public static string LanguageCulture { get; set; } = "";
        public static bool StartInBackground { get; set; }
        public static bool UpdateAvailable { get; private set; }
        /// <summary>
        /// The backup sets read from the target.
        /// </summary>
        public static BackupSetCache AllBackupSetsList { get; } = new BackupSetCache();

        /// <summary>
        /// Reads the settings, or creates and saves the defaults when there are none, then opens
        /// the app log. False when the settings can be neither read nor created.
        /// </summary>
        public static bool Init()
        {
            try
            {
                Directory.CreateDirectory(AppDataFolder);
                if (File.Exists(SettingsFilename))
                {
                    using (var stream = File.OpenRead(SettingsFilename))
                    {
                        Settings = (Settings)Serializer.Deserialize(stream);
                    }
                }
                else
                {
                    Settings = Settings.CreateDefault();
                    Save(true);
                }
                Globals.Log = new Logger(AppLogFilename, () => Settings.AppLogEnabled);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes to a temporary file first, so a failed save leaves the last good one.
        /// </summary>
        public static void Save(bool showErrorMessage)
        {
            try
            {
                Directory.CreateDirectory(AppDataFolder);
                string tempFilename = SettingsFilename + ".tmp";
                using (var stream = File.Create(tempFilename))
                {
                    Serializer.Serialize(stream, Settings);
                }
                if (File.Exists(SettingsFilename))
                {
                    File.Delete(SettingsFilename);
                }
                File.Move(tempFilename, SettingsFilename);
            }
            catch (Exception ex)
            {
                Globals.Log?.Error("Saving the settings failed: " + ex.Message);
                if (showErrorMessage)
                {
                    ErrorWhenSavingConfigCallback?.Invoke(ex);
                }
            }
        }

        public static void DoCheckUpdate(bool updateAvailable)
        {
            UpdateAvailable = updateAvailable;
        }

        public static void ResetExcludedFolders()
        {
            Settings.ExcludedFileObjects = new ExcludedFileObjectList();
            Settings.ExcludedFileObjects.AddRange(ExcludedFileObjectList.GetDefaults());
        }

        public static void UpdateTargetPath(string path)
        {
            Settings.Target.SetPath(path);
            AllBackupSetsList.Reset();
            Save(true);
        }
    }
}
