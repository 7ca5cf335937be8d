using System;
using System.Collections.Generic;
using System.IO;

namespace MelsaRa.FileBackup.LibEngine.DataStructures
{
    /// <summary>
    /// A snapshot of one drive. Two objects are equal when they name the same drive.
    /// </summary>
    public class DiskDrive
    {
        public string Name { get; private set; }
        public DriveType DriveType { get; private set; }
        public bool IsReady { get; private set; }
        public long AvailableFreeSpace { get; private set; }

        public DiskDrive(DriveInfo driveInfo)
        {
            Name = driveInfo.Name;
            // Reading these can throw for a drive that is gone or denies access. The drive then
            // counts as not ready with 0 free space, and Name is still set.
            try
            {
                DriveType = driveInfo.DriveType;
                IsReady = driveInfo.IsReady;
                AvailableFreeSpace = IsReady ? driveInfo.AvailableFreeSpace : 0;
            }
            catch
            {
                IsReady = false;
            }
        }

        public static List<DiskDrive> GetAllDiskDrives()
        {
            var drives = new List<DiskDrive>();
            foreach (DriveInfo driveInfo in DriveInfo.GetDrives())
            {
                drives.Add(new DiskDrive(driveInfo));
            }
            return drives;
        }

        public override bool Equals(object obj)
        {
            // Only the name counts, ignoring case. A snapshot with other free space or readiness
            // still equals an older one of the same drive.
            return obj is DiskDrive other && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            // Uses the same comparer as Equals, so equal drives hash alike. A null name hashes as
            // "".
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Name ?? "");
        }
    }
}
