/*
 * Holds the backup-job rows shown in a DataGrid and rebuilds them from the configured job list.
 * Update clears the rows, sorts the settings list by source path, keeps visible jobs that match
 * the current filter, and wraps each job in a view model whose property changes are passed on
 * through the two callbacks. Single rows can be added or swapped in place without a rebuild.
 * InitListView must run before UpdateBackupJobItem, which reads the grid's selection.
 */
using MelsaRa.FileBackup.LibEngine.BusinessLogic;
using MelsaRa.FileBackup.LibEngine.Configuration;
using MelsaRa.FileBackup.LibUI.Support;
using MelsaRa.FileBackup.WinApp.Dialogs;
using MelsaRa.FileBackup.WinApp.Properties;
using MelsaRa.FileBackup.WinApp.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace MelsaRa.FileBackup.WinApp
{
    public class BackupJobViewModelCollection : ObservableCollection<BackupJobViewModel>
    {
        /// <summary>
        /// Set in InitListView; UpdateBackupJobItem reads and restores its selection, so that
        /// method needs the grid to be set first.
        /// </summary>
        private DataGrid DataGrid;
        /// <summary>
        /// Passed to FilterMatch for each job on every rebuild; starts empty.
        /// </summary>
        private string Filter = "";

        public Action UpdateScanRunningCallback { get; set; }
        public Action UpdateStats { get; set; }

        public void SetFilter(string filter)
        {
            // An unchanged filter skips the full rebuild.
            if (Filter != filter)
            {
                Filter = filter;
                Update();
            }
        }

        public void InitListView(DataGrid dataGrid)
        {
            if (dataGrid == null)
            {
                throw new ArgumentNullException(nameof(dataGrid));
            }

            DataGrid = dataGrid;
            DataGrid.DataContext = this;
            Clear();
            Update();
        }

        public void AddBackupJobItem(BackupJobViewModel BackupJobItemVM)
        {
            // Goes to the top row without sort or filter; the next Update moves it to its sorted
            // place or drops it if it fails the filter.
            Insert(0, BackupJobItemVM);
        }

        public void UpdateBackupJobItem(BackupJobViewModel backupJobItemVM)
        {
            if (backupJobItemVM == null)
            {
                throw new ArgumentNullException(nameof(backupJobItemVM));
            }

            foreach (var item in Items)
            {
                if (item.BackupJob.ID == backupJobItemVM.BackupJob.ID)
                {
                    // Index and grid selection are saved before removal, so the replacement takes
                    // the same row and the selection does not jump. Returning right after the
                    // change means the loop never goes on over the changed collection; an ID with
                    // no match leaves everything as it was.
                    var idx = IndexOf(item);
                    var selectedIndex = DataGrid.SelectedIndex;
                    Remove(item);
                    Insert(idx, backupJobItemVM);
                    DataGrid.SelectedIndex = selectedIndex;
                    return;
                }
            }
        }

        public void Update()
        {
            Clear();
            AddBackupJobItems();
        }

        void AddBackupJobItems()
        {
            // Sorts the shared settings list itself in place, not a copy.
            AppConfig.Settings.BackupJobs.Sort(new BackupJobComparer());

            var items = AppConfig.Settings.BackupJobs.FindAll(p => p.Visible);

            foreach (var item in items)
            {
                var vm = new BackupJobViewModel(item);
                vm.PropertyChanged += BackupJob_ViewModel_PropertyChanged;
                if (vm.FilterMatch(Filter))
                {
                    Add(vm);
                }
            }
        }

        void BackupJob_ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(BackupJobViewModel.IsScanRunning))
            {
                UpdateScanRunningCallback?.Invoke();
            }
            else if (e.PropertyName == nameof(BackupJobViewModel.IsEnabled))
            {
                UpdateStats?.Invoke();
            }
        }

        public void RunScan(string folder)
        {
            Globals.Log?.Info(Resources.Log_RunScan);
            foreach (var backupJobItemVM in this)
            {
                if (backupJobItemVM.IsEnabled)
                {
                    // A null folder scans every enabled job; otherwise only jobs whose Source
                    // equals the folder string exactly are scanned.
                    if (folder == null || backupJobItemVM.BackupJob.Source == folder)
                    {
                        backupJobItemVM.ResetChangedFiles();
                        backupJobItemVM.ScanForChangedFiles();
                    }
                }
            }
        }

        public void CancelScan()
        {   // User stopped scan process manually
            Globals.Log?.Info(Resources.Log_ScanCanceledByUser);
            // Cancel goes to every row, enabled or not.
            foreach (var backupJobItemVM in this)
            {
                backupJobItemVM.CancelScan();
            }
        }

        class BackupJobComparer : IComparer<BackupJob>
        {
            public int Compare(BackupJob a, BackupJob b)
            {
                // Case-sensitive, culture-invariant order by SourcePath.
                return String.Compare(a.SourcePath, b.SourcePath, false, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
}
