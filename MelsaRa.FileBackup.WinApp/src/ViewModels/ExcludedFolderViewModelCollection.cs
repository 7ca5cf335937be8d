/*
 * Fills a DataGrid with one row per entry in AppConfig.Settings.ExcludedFileObjects. InitListView
 * binds the grid to this collection, then clears and reloads it, so calling it again gives a fresh
 * copy of the settings list instead of duplicates.
 */
using MelsaRa.FileBackup.LibEngine.Configuration;
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace MelsaRa.FileBackup.WinApp.ViewModels
{
    public class ExcludedFolderViewModelCollection : ObservableCollection<ExcludedFolderViewModel>
    {
        private DataGrid DataGrid;

        public void InitListView(DataGrid dataGrid)
        {
            if (dataGrid == null)
            {
                throw new ArgumentNullException("dataGrid");
            }

            DataGrid = dataGrid;
            DataGrid.ItemsSource = this;

            Clear();
            Init();
        }

        private void Init()
        {
            foreach (string excludedFolder in AppConfig.Settings.ExcludedFileObjects)
            {
                ExcludedFolderViewModel item = new ExcludedFolderViewModel() 
                {
                    ExcludedFolder = excludedFolder
                };

                this.Add(item);
            }
        }
    }
}
