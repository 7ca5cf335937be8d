/*
 * Edits the list of excluded folders kept in AppConfig.Settings.ExcludedFileObjects. Adding,
 * replacing, removing or resetting entries changes the settings and saves them. Update then
 * rebuilds the data grid through the view model and refreshes the buttons. The grid is never
 * edited directly here; it is refilled after every change, so it always shows what the settings
 * hold.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelsaRa.FileBackup.LibEngine.Configuration;
using MelsaRa.FileBackup.LibUI.UIElements;
using MelsaRa.FileBackup.WinApp.Dialogs;
using MelsaRa.FileBackup.WinApp.ViewModels;
using DataGrid = System.Windows.Controls.DataGrid;

namespace MelsaRa.FileBackup.WinApp.UIElements.Controls
{
    public partial class ExcludedFoldersControl
    {
        /// <summary>
        /// One view model instance is reused, and each call to Update refills the grid through it.
        /// </summary>
        private readonly ExcludedFolderViewModelCollection ExcludedFolderList_ViewModel = new ExcludedFolderViewModelCollection();

        public ExcludedFoldersControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// An empty oldFolder means a new entry is added; otherwise the chosen folder replaces
        /// oldFolder. Cancelling, picking the same folder, or picking one that is already listed
        /// leaves the settings unchanged.
        /// </summary>
        private void BrowseFolder(string oldFolder)
        {
            if (!FileDialogs.BrowseForFolder(out string folder))
            {
                return;
            }

            if (oldFolder == folder)
            {
                return;
            }

            if (AppConfig.Settings.ExcludedFileObjects.Exists(folder))
            {
                MessageBoxEx.Show(string.Format(Properties.Resources.Msg_AddFolder_AlreadyExists, folder), Properties.Resources.Msg_AddFolder_AlreadyExists_Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // The old entry is removed only after all checks pass, so a rejected choice keeps the
            // existing exclusion.
            if (!string.IsNullOrEmpty(oldFolder))
            {
                AppConfig.Settings.ExcludedFileObjects.Remove(oldFolder);
            }
            // A wildcard is appended before the folder is stored; for example, choosing C:\Temp
            // stores C:\Temp\*.
            AppConfig.Settings.ExcludedFileObjects.Add(Path.Combine(folder, "*"));
            AppConfig.Save(true);

            Update();
        }

        private void AddFolder_Click(object sender, RoutedEventArgs e)
        {
            BrowseFolder("");
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            ShowEditDialog();
        }

        private void ShowEditDialog()
        {
            if (ExcludedFoldersDataGrid.SelectedItem != null)
            {
                // SelectedItem is the first selected row, so when several rows are selected only
                // that one is edited.
                BrowseFolder(((ExcludedFolderViewModel)ExcludedFoldersDataGrid.SelectedItem).ExcludedFolder);
            }

        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // One selected row gets the singular message, and more rows get their count formatted
            // in. With nothing selected the Remove button is disabled, so this handler is not
            // reached.
            if (MessageBoxEx.Show(ExcludedFoldersDataGrid.SelectedItems.Count == 1 ?  Properties.Resources.Remove_1Item_Msg : string.Format(Properties.Resources.Remove_nItems_Msg, ExcludedFoldersDataGrid.SelectedItems.Count),  Properties.Resources.Remove_Items_Title,  MessageBoxButton.YesNo,  MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Entries are removed from the settings and not from the grid, so SelectedItems
                // does not change during the loop. The grid is refilled once, after the save.
                foreach (ExcludedFolderViewModel excludedFolderView in ExcludedFoldersDataGrid.SelectedItems)
                {
                    AppConfig.Settings.ExcludedFileObjects.Remove(excludedFolderView.ExcludedFolder);
                }
                AppConfig.Save(true);

                Update();
            }
        }

        private void ExcludedFoldersDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateFoldersButtons();
        }

        public void Update()
        {
            ExcludedFolderList_ViewModel.InitListView(ExcludedFoldersDataGrid);
            UpdateFoldersButtons();
        }

        private void UpdateFoldersButtons()
        {
            // Edit is enabled for multiple selections too; in that case ShowEditDialog works on
            // the first selected row.
            long nrOfSelectedItems = ExcludedFoldersDataGrid.SelectedItems.Count;
            Edit.IsEnabled = nrOfSelectedItems >= 1;
            Remove.IsEnabled = nrOfSelectedItems >= 1;

            AddFolder.IsEnabled = true;
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBoxEx.Show(Properties.Resources.ExcludedFolders_Reset_Msg,  Properties.Resources.ExcludedFolders_Reset_Title,  MessageBoxButton.YesNo,  MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Like every other change here, this is followed by Save and Update, so the grid
                // shows the reset list.
                AppConfig.ResetExcludedFolders();
                AppConfig.Save(true);

                Update();
            }
        }

        /// <summary>
        /// A double-click does the same as the Edit button and does nothing when no row is
        /// selected.
        /// </summary>
        private void ExcludedFoldersDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ShowEditDialog();
        }
    }
}
