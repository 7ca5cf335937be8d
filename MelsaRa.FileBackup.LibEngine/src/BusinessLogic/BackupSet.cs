using MelsaRa.FileBackup.LibEngine.Configuration;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace MelsaRa.FileBackup.LibEngine.BusinessLogic
{
    /// <summary>
    /// One file held by a backup set.
    /// </summary>
    public class BackupSetFile
    {
        public string RelativePath { get; set; }
        public long Length { get; set; }
        public DateTime LastWriteTimeUtc { get; set; }
    }

    /// <summary>
    /// The files one backup run copied for one job. On the target it is a folder
    /// "yyyyMMdd-HHmmss-fff\jobID" holding the copies under "Files" and its index beside them.
    /// </summary>
    public class BackupSet : ICloneable
    {
        public const string IndexFilename = "BackupSet.xml";
        public const string FilesFolder = "Files";
        public const string FolderNameFormat = "yyyyMMdd-HHmmss-fff";
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(BackupSet));

        public string MachineName { get; set; } = Environment.MachineName;
        public string UserName { get; set; } = Environment.UserName;
        public DateTime CreationTime { get; set; }
        public Guid BackupJobID { get; set; }
        public string Source { get; set; } = "";
        public BackupJob.Type SourceType { get; set; }
        public FileStats FilesChanged { get; set; } = new FileStats();
        public List<BackupSetFile> Files { get; set; } = new List<BackupSetFile>();

        /// <summary>
        /// The set's folder on the target.
        /// </summary>
        [XmlIgnore]
        public string Path { get; set; }

        [XmlIgnore]
        public BackupJob BackupJob => AppConfig.Settings.BackupJobs.Find(p => p.ID == BackupJobID);

        [XmlIgnore]
        public string FilesPath => System.IO.Path.Combine(Path, FilesFolder);

        public static string GetFolderName(DateTime creationTime)
        {
            return creationTime.ToString(FolderNameFormat);
        }

        public void WriteIndex()
        {
            Directory.CreateDirectory(Path);
            using (var stream = File.Create(System.IO.Path.Combine(Path, IndexFilename)))
            {
                Serializer.Serialize(stream, this);
            }
        }

        /// <summary>
        /// The set whose index lies in the folder, or null when there is none or it cannot be read.
        /// </summary>
        public static BackupSet ReadIndex(string folder)
        {
            try
            {
                using (var stream = File.OpenRead(System.IO.Path.Combine(folder, IndexFilename)))
                {
                    var backupSet = (BackupSet)Serializer.Deserialize(stream);
                    backupSet.Path = folder;
                    return backupSet;
                }
            }
            catch
            {
                return null;
            }
        }

        public object Clone()
        {
            var backupSet = (BackupSet)MemberwiseClone();
            backupSet.FilesChanged = FilesChanged.Clone();
            backupSet.Files = Files.ToList();
            return backupSet;
        }
    }

    /// <summary>
    /// The backup sets found on the target, read once until Reset.
    /// </summary>
    public class BackupSetCache
    {
        private List<BackupSet> BackupSets;
        private readonly object Lock = new object();

        public void Reset()
        {
            lock (Lock)
            {
                BackupSets = null;
            }
        }

        public List<BackupSet> GetBackupSets()
        {
            lock (Lock)
            {
                if (BackupSets == null)
                {
                    BackupSets = new List<BackupSet>();
                    string target = BackupJob.TargetPath;
                    if (FileOperations.DirectoryExists(target))
                    {
                        // Only folders named like a run: a target at a drive root holds others too.
                        foreach (string runFolder in Directory.GetDirectories(target).Where(f => DateTime.TryParseExact(Path.GetFileName(f), BackupSet.FolderNameFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out _)))
                        {
                            foreach (string setFolder in Directory.GetDirectories(runFolder))
                            {
                                var backupSet = BackupSet.ReadIndex(setFolder);
                                if (backupSet != null)
                                {
                                    BackupSets.Add(backupSet);
                                }
                            }
                        }
                    }
                    BackupSets.Sort((a, b) => a.CreationTime.CompareTo(b.CreationTime));
                }
                return BackupSets;
            }
        }
    }
}
