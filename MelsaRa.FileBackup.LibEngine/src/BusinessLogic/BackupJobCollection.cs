using MelsaRa.FileBackup.LibEngine.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MelsaRa.FileBackup.LibEngine.BusinessLogic
{
    /// <summary>
    /// The ready-made folder jobs: libraries (Documents), media (Pictures, Music, Videos) and all
    /// files (the user profile). A removed job is hidden, not deleted, so its backups stay
    /// restorable and it keeps them when added again.
    /// </summary>
    public static class BackupJobCollection
    {
        public static List<string> LibraryFolders => GetFolders(Environment.SpecialFolder.MyDocuments);
        public static List<string> MediaFolders => GetFolders(Environment.SpecialFolder.MyPictures, Environment.SpecialFolder.MyMusic, Environment.SpecialFolder.MyVideos);
        public static List<string> AllFilesFolders => GetFolders(Environment.SpecialFolder.UserProfile);

        public static bool CheckForLibraryFolders => HasVisibleJobs(LibraryFolders);
        public static bool CheckForMediaFolders => HasVisibleJobs(MediaFolders);
        public static bool CheckForAllFiles => HasVisibleJobs(AllFilesFolders);

        public static List<BackupJob> SetLibraryFolders(bool add) => SetFolders(LibraryFolders, add);
        public static List<BackupJob> SetMediaFolders(bool add) => SetFolders(MediaFolders, add);
        public static List<BackupJob> SetAllFiles(bool add) => SetFolders(AllFilesFolders, add);

        /// <summary>
        /// Adds a visible folder job for each folder, or hides them, then saves the settings.
        /// Returns the jobs that were added or shown again.
        /// </summary>
        public static List<BackupJob> SetFolders(List<string> folders, bool add)
        {
            var changed = new List<BackupJob>();
            foreach (string folder in folders)
            {
                BackupJob job = FindFolderJob(folder);
                if (add && (job == null || !job.Visible))
                {
                    if (job == null)
                    {
                        job = new BackupJob { ID = Guid.NewGuid(), Source = folder, SourceType = BackupJob.Type.Folder };
                        AppConfig.Settings.BackupJobs.Add(job);
                    }
                    job.Visible = true;
                    job.Enabled = true;
                    job.DateLastModified = DateTime.Now;
                    changed.Add(job);
                }
                else if (!add && job != null && job.Visible)
                {
                    job.Visible = false;
                    job.DateLastModified = DateTime.Now;
                }
            }
            AppConfig.Save(true);
            return changed;
        }

        private static BackupJob FindFolderJob(string folder)
        {
            return AppConfig.Settings.BackupJobs.Find(j => j.IsFolder && string.Equals(j.Source, folder, StringComparison.OrdinalIgnoreCase));
        }

        private static bool HasVisibleJobs(List<string> folders)
        {
            return folders.Count > 0 && folders.All(f => FindFolderJob(f)?.Visible == true);
        }

        private static List<string> GetFolders(params Environment.SpecialFolder[] specialFolders)
        {
            return specialFolders.Select(Environment.GetFolderPath).Where(f => !string.IsNullOrEmpty(f) && Directory.Exists(f)).Distinct().ToList();
        }
    }
}
