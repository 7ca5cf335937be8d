/*
 * Lets the user choose which groups of folders a backup covers. Each checkbox click passes the new
 * checked state to a callback that the host sets. Update then re-reads the stored flags from
 * BackupJobCollection, so the boxes show what was actually recorded. If a callback is unset,
 * Update just puts the box back to its stored value.
 */
using System.Windows;
using System.Windows.Controls;
using MelsaRa.FileBackup.LibEngine.BusinessLogic;

namespace MelsaRa.FileBackup.WinApp.UIElements.Controls
{
    public partial class AddFolderControl
    {
        public System.Action<bool> AddLibraryFoldersCallback { get; set; }
        public System.Action<bool> AddMediaFoldersCallback { get; set; }
        public System.Action<bool> AddAllFilesCallback { get; set; }
        public System.Action AddFolderCallback { get; set; }

        public AddFolderControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This is the only place in this class where the checkboxes are set from code, so call it
        /// after the stored flags change elsewhere.
        /// </summary>
        public void Update()
        {
            AddLibraries.IsChecked = BackupJobCollection.CheckForLibraryFolders;
            AddMedia.IsChecked = BackupJobCollection.CheckForMediaFolders;
            AddAllFiles.IsChecked = BackupJobCollection.CheckForAllFiles;
        }

        private void AddFolder_Click(object sender, RoutedEventArgs e)
        {
            AddFolderCallback?.Invoke();
            Update();
        }

        private void AddLibraries_Click(object sender, RoutedEventArgs e)
        {
            AddLibraryFoldersCallback?.Invoke(AddLibraries.IsChecked == true);
            Update();
        }

        private void AddMedia_Click(object sender, RoutedEventArgs e)
        {
            AddMediaFoldersCallback?.Invoke(AddMedia.IsChecked == true);
            Update();
        }

        private void AddAllFiles_Click(object sender, RoutedEventArgs e)
        {
            // Library and media are switched off before all-files is switched on, so those two are
            // not left set alongside all files.
            if (AddAllFiles.IsChecked == true)
            {
                // Die Auswahl enthält dann diese eine
                AddLibraryFoldersCallback?.Invoke(false);
                AddMediaFoldersCallback?.Invoke(false);
                AddAllFilesCallback?.Invoke(true);
            }
            else
            {
                AddAllFilesCallback?.Invoke(false);
            }
            Update();
        }

    }
}
