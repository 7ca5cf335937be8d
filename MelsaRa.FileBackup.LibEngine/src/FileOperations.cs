using System;
using System.IO;

namespace MelsaRa.FileBackup.LibEngine
{
    /// <summary>
    /// File system checks that never throw: an invalid path gives false or null.
    /// </summary>
    public static class FileOperations
    {
        public static bool DirectoryExists(string path)
        {
            try
            {
                return !string.IsNullOrEmpty(path) && Directory.Exists(path);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// True only for an existing file, not for a folder.
        /// </summary>
        public static bool Exists(string path)
        {
            try
            {
                return !string.IsNullOrEmpty(path) && File.Exists(path);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A valid path is absolute, has no invalid characters and lies on a ready drive; it need not exist.
        /// </summary>
        public static bool IsPathValid(string path)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || !Path.IsPathRooted(path))
                {
                    return false;
                }
                return Path.GetFullPath(path).Length > 0 && GetDriveInfo(path) != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The drive that holds the path, or null when it is missing or not ready.
        /// </summary>
        public static DriveInfo GetDriveInfo(string path)
        {
            try
            {
                string root = Path.GetPathRoot(Path.GetFullPath(path));
                var driveInfo = string.IsNullOrEmpty(root) ? null : new DriveInfo(root);
                return driveInfo != null && driveInfo.IsReady ? driveInfo : null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// "D:\" gives "D:"; a root of only a separator stays as it is.
        /// </summary>
        public static string RemoveLastDirectorySeperator(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            string trimmed = path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return trimmed.Length == 0 ? path : trimmed;
        }
    }
}
