/*
 * Binds a DataGrid to one FileGroupViewModel per entry in AppConfig.Settings.FileGroupObjects.
 * Callers mark groups with SetEnabled and read back the IDs of the selected groups with
 * EnabledFileGroupsIDs. Update builds new view models, so it resets every Enabled flag to true.
 */
using MelsaRa.FileBackup.LibEngine.Configuration;
using MelsaRa.FileBackup.LibEngine.DataStructures;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace MelsaRa.FileBackup.WinApp.ViewModels
{
    public class FileGroupViewModelCollection : ObservableCollection<FileGroupViewModel>
    {
        private DataGrid FileGroupDataGrid;


        public void InitListView(DataGrid dataGrid)
        {
            if (dataGrid == null)
            {
                throw new ArgumentNullException("dataGrid");
            }

            FileGroupDataGrid = dataGrid;
            FileGroupDataGrid.ItemsSource = this;

            Update();
        }

        public void Update()
        {
            Clear();
            List<FileGroup> fileGroups = AppConfig.Settings.FileGroupObjects;
            foreach (var fileGroup in fileGroups)
            {
                FileGroupViewModel item = new FileGroupViewModel(fileGroup);
                Add(item);
            }
        }

        public void SetEnabled(Guid id, bool enabled)
        {
            foreach (var item in this)
            {
                // Every item with a matching ID is changed, not just the first; an unknown ID
                // changes nothing.
                if (item.FileGroup.ID == id)
                {
                    item.Enabled = enabled;
                }
            }
        }

        /// <summary>
        /// Selects or clears all groups at once.
        /// </summary>
        public void SetEnabled(bool enabled)
        {
            foreach (var item in this)
            {
                item.Enabled = enabled;
            }
        }

        private List<FileGroup> EnabledFileGroups()
        {
            List<FileGroup> list = new List<FileGroup>();

            foreach (var item in this)
            {
                if (item.Enabled)
                {
                    list.Add(item.FileGroup);
                }
            }
            return list;
        }

        /// <summary>
        /// IDs come out in the grid's item order; if nothing is enabled the result is an empty
        /// list.
        /// </summary>
        public List<Guid> EnabledFileGroupsIDs()
        {
            List<FileGroup> list = EnabledFileGroups();
            List<Guid> ids = new List<Guid>();
            if (list != null)
            {
                foreach (var item in list)
                {
                    ids.Add(item.ID);
                }
            }
            return ids;
        }
    }
}
