/*
 * Binds a DataGrid to a list of backup sets taken from every configured backup job. Update clears
 * the list, optionally reloads each job's backups, keeps only the jobs that pass the source filter
 * and groups their sets by CreationTime. Each group becomes one root row, and the newest group
 * comes first. The root's Children hold one view model per set in the group, including a separate
 * one for the set the root was built from. InitListView must run before SetFilter or Update,
 * because Update ends in RefreshDataGrid, which uses the stored DataGrid.
 */
using Common.Wpf.Data;
using MelsaRa.FileBackup.LibEngine.BusinessLogic;
using MelsaRa.FileBackup.LibEngine.Configuration;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

namespace MelsaRa.FileBackup.WinApp.ViewModels
{
    public class BackupSetListViewModelCollection : ObservableCollection<BackupSetViewModel>
    {
        /// <summary>
        /// An empty filter lets every job's sets through.
        /// </summary>
        private string Filter = "";
        private DataGrid DataGrid;

        public void SetFilter(string filter)
        {
            // The list is rebuilt only when the filter text changes, and the backups are not
            // reloaded.
            if (Filter != filter)
            {
                Filter = filter;
                Update(reloadBackupItems: false);
            }
        }

        public void InitListView(DataGrid dataGrid)
        {
            if (dataGrid == null)
            {
                throw new ArgumentNullException("dataGrid");
            }

            DataGrid = dataGrid;
            DataGrid.ItemsSource = this;

            Update(reloadBackupItems: true);
        }

        public void AddBackupSet(BackupSetViewModel BackupSetVM)
        {
            Insert(0, BackupSetVM);
        }

        public void Update(bool reloadBackupItems)
        {
            List<KeyValuePair<Guid, BackupSet>> listOfBackups = new List<KeyValuePair<Guid, BackupSet>>();
            Clear();
            if (reloadBackupItems)
            {
                // The shared list is reset and each job loads its backups again before the jobs'
                // BackupSetList values are read below.
                AppConfig.AllBackupSetsList.Reset();

                foreach (BackupJob backupJob in AppConfig.Settings.BackupJobs)
                {
                    backupJob.GetAllBackups();
                }
            }
            foreach (BackupJob job in AppConfig.Settings.BackupJobs)
            {
                // The filter keeps the sets of jobs whose source contains it, as in the jobs grid.
                if (!string.IsNullOrEmpty(Filter) && job.SourcePath.IndexOf(Filter, StringComparison.CurrentCultureIgnoreCase) < 0)
                {
                    continue;
                }
                foreach (BackupSet item in job.BackupSetList)
                {
                    // The job ID travels with each set so AddBackupItemItems can find the owning
                    // job again.
                    listOfBackups.Add(new KeyValuePair<Guid, BackupSet>(job.ID, item));
                }
            }
            AddBackupItemItems(listOfBackups);
            RefreshDataGrid();
        }

        private void AddBackupItemItems(List<KeyValuePair<Guid, BackupSet>> listOfBackups)
        {
            // The SortedDictionary orders groups by ascending CreationTime; Reverse then yields
            // newest first. Example: sets at 10:00 from job A, 10:00 from job B and 09:00 from job
            // A give two rows, a 10:00 root with two children followed by a 09:00 root with one
            // child.
            SortedDictionary<DateTime, List<KeyValuePair<Guid, BackupSet>>> listOfBackupsOrdered = new SortedDictionary<DateTime, List<KeyValuePair<Guid, BackupSet>>>();

            foreach (KeyValuePair<Guid, BackupSet> backupItem in listOfBackups)
            {
                if (!listOfBackupsOrdered.ContainsKey(backupItem.Value.CreationTime))
                {
                    listOfBackupsOrdered[backupItem.Value.CreationTime] = new List<KeyValuePair<Guid, BackupSet>>();
                }
                listOfBackupsOrdered[backupItem.Value.CreationTime].Add(backupItem);
            }
            foreach (KeyValuePair<DateTime, List<KeyValuePair<Guid, BackupSet>>> group in listOfBackupsOrdered.Reverse())
            {
                List<KeyValuePair<Guid, BackupSet>> list = group.Value;
                BackupSetViewModel backupSetViewModel = null;
                foreach (KeyValuePair<Guid, BackupSet> item in list)
                {
                    // List.Find returns null when no configured job has this ID, and that null is
                    // passed on to the view models.
                    BackupJob backupJob = AppConfig.Settings.BackupJobs.Find(p => p.ID == item.Key);
                    BackupSetViewModel childViewModel = new BackupSetViewModel(item.Value, backupJob);
                    if (backupSetViewModel == null)
                    {
                        // The root is a distinct instance from the first child even though both
                        // wrap the same set; InitAsRoot receives the whole group.
                        backupSetViewModel = new BackupSetViewModel(item.Value, backupJob);
                        backupSetViewModel.InitAsRoot(list);
                        Add(backupSetViewModel);
                    }
                    backupSetViewModel.Children.Add(childViewModel);
                }
            }
        }

        /// <summary>
        /// Clears any existing sort and adds one SortDescription per index in the order given, so
        /// the first index is the primary key. It then removes the sort arrow from every column and
        /// shows it only on the chosen ones. Any exception, such as an index outside Columns, ends
        /// the method silently.
        /// </summary>
        public static void SortDataGrid(DataGrid dataGrid, int[] columnIndex, ListSortDirection sortDirection = ListSortDirection.Ascending)
        {
            if (dataGrid == null)
            {
                throw new ArgumentNullException("dataGrid");
            }

            if (columnIndex == null)
            {
                throw new ArgumentNullException("columnIndex");
            }

            try
            {
                dataGrid.Items.SortDescriptions.Clear();

                foreach (int i in columnIndex)
                {
                    DataGridColumn dataGridColumn = dataGrid.Columns[i];
                    dataGrid.Items.SortDescriptions.Add(new SortDescription(dataGridColumn.SortMemberPath, sortDirection));
                }

                foreach (DataGridColumn column in dataGrid.Columns)
                {
                    column.SortDirection = null;
                }

                foreach (int i in columnIndex)
                {
                    dataGrid.Columns[i].SortDirection = sortDirection;
                }

                dataGrid.Items.Refresh();
            }
            catch
            {
            }
        }

        public void RefreshDataGrid()
        {
            ICollectionView dataView = CollectionViewSource.GetDefaultView(DataGrid.ItemsSource);
            // The selection is cleared before the refresh so no row stays selected from the
            // previous contents.
            DataGrid.SelectedIndex = -1;
            DataGrid.Items.Refresh();
        }
    }
}
