using MelsaRa.FileBackup.LibEngine.Configuration;
using MelsaRa.FileBackup.LibEngine.DataStructures;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace MelsaRa.FileBackup.LibEngine.BusinessLogic
{
    /// <summary>
    /// A folder or a single file to back up to the configured target.
    /// </summary>
    public partial class BackupJob : ICloneable
    {
        public enum Type
        {
            Folder,
            File
        }

        public Guid ID { get; set; }
        public string Source { get; set; } = "";
        public Type SourceType { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public string Comment { get; set; } = "";
        public bool IncludeSubfolders { get; set; } = true;
        /// <summary>
        /// Empty means files of every kind.
        /// </summary>
        public List<Guid> FileGroupIDs { get; set; } = new List<Guid>();
        public DateTime DateCreated { get; set; } = DateTime.Now;
        public DateTime DateLastModified { get; set; } = DateTime.Now;
        public DateTime? DateLastRun { get; set; }

        [XmlIgnore]
        public string SourcePath => Source;
        [XmlIgnore]
        public bool IsFile => SourceType == Type.File;
        [XmlIgnore]
        public bool IsFolder => SourceType == Type.Folder;

        /// <summary>
        /// Every job backs up to the one configured target.
        /// </summary>
        public static string TargetPath => AppConfig.Settings.Target.Path;
        [XmlIgnore]
        public BackupTarget Target => AppConfig.Settings.Target;

        /// <summary>
        /// The worker that runs ScanForChangedItems; it receives each changed file.
        /// </summary>
        [XmlIgnore]
        public BackgroundWorker Worker { get; set; }

        /// <summary>
        /// A copy that can be edited without touching this job; the ID stays the same.
        /// </summary>
        public object Clone()
        {
            var job = (BackupJob)MemberwiseClone();
            job.FileGroupIDs = new List<Guid>(FileGroupIDs ?? new List<Guid>());
            return job;
        }
    }
}
