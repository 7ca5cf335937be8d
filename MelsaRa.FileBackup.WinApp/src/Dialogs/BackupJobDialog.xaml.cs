/*
 * Lets the user add or edit one backup job whose source is either a file or a folder, and returns
 * the result through a callback. Each constructor works on a clone of the job or view model it is
 * given. Each constructor then calls Init, which builds the window, sets the title and subfolder
 * option from the edit type, preselects file groups and watches the view model. Each Source or
 * TargetPath change re-runs UpdateDialog to enable or disable OK. OK stores the file-group choice
 * on the job and passes the view model and edit type to UpdateFuncCallback.
 */
using MelsaRa.FileBackup.LibEngine;
using MelsaRa.FileBackup.LibEngine.BusinessLogic;
using MelsaRa.FileBackup.LibEngine.Configuration;
using MelsaRa.FileBackup.LibUI.UIElements;
using MelsaRa.FileBackup.LibUI.Windows;
using MelsaRa.FileBackup.WinApp.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows;

namespace MelsaRa.FileBackup.WinApp.Dialogs
{
    public partial class BackupJobDialog : Window
    {
        /// <summary>
        /// Starts as a fresh view model, which stays in use when a constructor gets null.
        /// </summary>
        private BackupJobViewModel BackupJobItemVM = new BackupJobViewModel();
        private FileGroupViewModelCollection FileGroupListVM = new FileGroupViewModelCollection();

        /// <summary>
        /// Set by the caller before the dialog is shown; when null, OK only closes the dialog.
        /// </summary>
        public Action<BackupJobViewModel, EditType> UpdateFuncCallback { get; set; }

        public enum EditType
        {
            Undefined,
            AddFile,
            EditFile,
            AddFolder,
            EditFolder
        }
        /// <summary>
        /// Set once by a constructor; IsFileSource and IsItemAdded read it.
        /// </summary>
        private EditType _EditType;

        public BackupJobDialog(EditType editType, BackupJob backupJobItem = null)
        {
            if (backupJobItem != null)
            {
                BackupJobItemVM.BackupJob = backupJobItem.Clone() as BackupJob;
            }
            _EditType = editType;
            Init();
        }

        public BackupJobDialog(EditType editType, BackupJobViewModel backupJobItemVM)
        {
            if (backupJobItemVM != null)
            {
                BackupJobItemVM = (BackupJobViewModel)backupJobItemVM.Clone();
            }
            _EditType = editType;
            Init();
        }

        /// <summary>
        /// Undefined counts as a folder source and as an edit, so it gets the edit title.
        /// </summary>
        private bool IsFileSource => _EditType == EditType.AddFile || _EditType == EditType.EditFile;
        private bool IsItemAdded => _EditType == EditType.AddFile || _EditType == EditType.AddFolder;

        private void Init()
        {
            InitializeComponent();
            CenteredWindow.Set(this);

            if (IsFileSource)
            {
                // Synchronizing subfolders has no meaning for a single file, so the option is
                // hidden.
                SynchronizeSubfolders.Visibility = Visibility.Collapsed;
            }

            LoadAllFileGroupsToDataGrid();
            Loaded += (sender, e) => MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
            Title = IsItemAdded ? Properties.Resources.BackupJob_Title_Add : Properties.Resources.BackupJob_Title_Edit;

            // Subscribed before the first UpdateDialog, so later Source or TargetPath changes
            // re-check the OK button.
            BackupJobItemVM.PropertyChanged += BackupJobItemVM_PropertyChanged;

            UpdateDialog();
        }

        private void BackupJobItemVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(BackupJobViewModel.Source) || e.PropertyName == nameof(BackupJobViewModel.TargetPath))
            {
                UpdateDialog();
            }
        }

        private void LoadAllFileGroupsToDataGrid()
        {
            FileGroupListVM.InitListView(FileGroupDataGrid);

            // A null or empty ID list means the job backs up all files.
            if (BackupJobItemVM.FileGroupIDs == null || BackupJobItemVM.FileGroupIDs.Count == 0)
            {
                FileGroup_AllowAllFiles.IsChecked = true;
            }
            else
            {
                FileGroup_AllowOnlySelectedFiles.IsChecked = true;
                // All groups are disabled first, so with IDs {A} only group A ends up enabled.
                FileGroupListVM.SetEnabled(false);
                foreach (Guid fileGroupId in BackupJobItemVM.FileGroupIDs)
                {
                    FileGroupListVM.SetEnabled(fileGroupId, true);
                }
            }
        }

        private void UpdateDialog()
        {
            // Only Source is checked, as a file or a folder by edit type, even when TargetPath
            // changed.
            var isTargetValid = IsFileSource ? FileOperations.Exists(BackupJobItemVM.Source) : FileOperations.DirectoryExists(BackupJobItemVM.Source);
            OK.IsEnabled = isTargetValid;
        }

        #region events

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();

            // IsChecked is a nullable bool, so null counts as unchecked and an empty list is
            // stored, meaning all files.
            BackupJobItemVM.BackupJob.FileGroupIDs = FileGroup_AllowOnlySelectedFiles.IsChecked == true ? FileGroupListVM.EnabledFileGroupsIDs() : new List<Guid>();

            UpdateFuncCallback?.Invoke(BackupJobItemVM, _EditType);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Globals.Log?.Debug("Initialize BackupJobItem/process items");

            // The view model becomes the binding source only once the window has loaded.
            DataContext = BackupJobItemVM;
        }

        private void SourceItem_BrowseForFolderButton_Click(object sender, RoutedEventArgs e)
        {
            // A cancelled browse leaves the path text as it was.
            if (Browse(out string selectedPath))
            {
                SourcePath.Text = selectedPath;
            }
        }

        private bool Browse(out string selectedPath)
        {
            if (IsFileSource)
            {
                return FileDialogs.BrowseForFile(out selectedPath);
            }
            else
            {
                return FileDialogs.BrowseForFolder(out selectedPath);
            }
        }

        private void BackupJob_FileGroup_ApplyChanged(object sender, RoutedEventArgs e)
        {
            // The group grid can be changed only while "only selected files" is checked.
            FileGroupDataGrid.IsEnabled = FileGroup_AllowOnlySelectedFiles.IsChecked == true;
        }

        #endregion

    }
}
