using System.Xml.Serialization;

namespace MelsaRa.FileBackup.LibEngine.DataStructures
{
    /// <summary>
    /// The folder or drive that backups are written to.
    /// </summary>
    public class BackupTarget
    {
        private string _Path = "";

        public string Path
        {
            get { return _Path; }
            set { _Path = value ?? ""; }
        }

        /// <summary>
        /// The drive that holds Path, or null for an invalid path.
        /// </summary>
        [XmlIgnore]
        public DiskDrive DiskDrive
        {
            get
            {
                var driveInfo = FileOperations.IsPathValid(Path) ? FileOperations.GetDriveInfo(Path) : null;
                return driveInfo == null ? null : new DiskDrive(driveInfo);
            }
        }

        public void SetPath(string path)
        {
            Path = path;
        }
    }
}
