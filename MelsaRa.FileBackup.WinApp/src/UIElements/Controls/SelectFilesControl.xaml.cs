/*
 * Lets the user browse a FileObject tree one folder level at a time in a DataGrid and turn rows on
 * or off through IsEnabled. Init must receive the tree first. ListFiles rebuilds the grid's
 * ObservableCollection of view models for the current folder, or for the top-level roots, and
 * subscribes to each row so that an IsEnabled change refreshes the header checkbox and the status
 * text. Counts and sizes come from host callbacks, and UpdateWizardButtonsCallback lets the host
 * refresh its wizard buttons. Column sorting is done in place by FileObjectVMComparer instead of
 * by the grid.
 */
using MelsaRa.FileBackup.LibEngine.BusinessLogic;
using MelsaRa.FileBackup.WinApp.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MelsaRa.FileBackup.WinApp.UIElements.Controls
{
    public partial class SelectFilesControl : UserControl
    {
        /// <summary>
        /// Root of the tree; the top-level listing shows the children of its children that are
        /// marked IsRoot.
        /// </summary>
        private FileObject FileList;
        public Action UpdateWizardButtonsCallback { get; set; }
        /// <summary>
        /// Supplied by the host; when it is unset, the count is taken as 0.
        /// </summary>
        public Func<long> SelectedFilesCountCallback { get; set; }
        public Func<long> SelectedFilesLengthCallback { get; set; }
        /// <summary>
        /// Null means the top-level listing is shown rather than a folder.
        /// </summary>
        private FileObject CurrentFolder;
        /// <summary>
        /// True only while UpdateButtons writes the header checkbox, so SetAllFileObjects ignores
        /// that programmatic change.
        /// </summary>
        private bool UpdatingIsEnabledButton;

        public SelectFilesControl()
        {
            InitializeComponent();
        }

        public void Init(FileObject fileList)
        {
            FileList = fileList;

            // prevent client side sorting which breaks updating the order in the ObservableCollection
            FileObjectsDataGrid.Sorting += SortHandler;
            ListFiles(null);
            UpdateStatsAndWizard();
        }

        /// <summary>
        /// Marks the event handled so the grid applies no sort of its own, then flips the column
        /// direction (unset or Descending becomes Ascending, Ascending becomes Descending) and
        /// sorts the bound collection with the comparer keyed on the column's SortMemberPath.
        /// </summary>
        private void SortHandler(object sender, DataGridSortingEventArgs e)
        {
            // Get the column being sorted
            DataGridColumn column = e.Column;
            // Prevent the built-in sort from sorting
            e.Handled = true;

            //Toggle clicked column's sort direction
            column.SortDirection = column.SortDirection != ListSortDirection.Ascending
                ? ListSortDirection.Ascending
                : ListSortDirection.Descending;
            
            // actually start sorting
            ((ObservableCollection<FileObjectViewModel>)FileObjectsDataGrid.ItemsSource).Sort(p => p, new FileObjectVMComparer((ListSortDirection)column.SortDirection, e.Column.SortMemberPath));
        }

        private void ListFiles(FileObject currentFolder)
        {
            CurrentFolder = currentFolder;
            var files = new ObservableCollection<FileObjectViewModel>();

            // Children are copied with ToArray before they are iterated, so the listing works from
            // a snapshot of each collection.
            if (currentFolder == null)
            {
                foreach (var root in FileList.Children.ToArray())
                    foreach (var fileObject in root.Children.ToArray())
                        if (fileObject.IsRoot)
                            files.Add(new FileObjectViewModel() { FileObject = fileObject });
            }
            else
            {
                // Inside a folder, a synthetic ".." row is added; it is a folder so it can be
                // double-clicked, and the comparer always keeps it first.
                var goParent = new FileObjectViewModel() { FileObject = new FileObject(), IsSpecialGoParent = true };
                goParent.FileObject.IsFolder = true;
                goParent.FileObject.Name = "..";
                files.Add(goParent);

                foreach (var fileObject in currentFolder.Children.ToArray())
                    files.Add(new FileObjectViewModel() { FileObject = fileObject });
            }

            FileObjectsDataGrid.ItemsSource = files;

            // "FullPath" falls to the comparer's default branch: folders come first, then
            // ascending invariant path order.
            files.Sort(p => p, new FileObjectVMComparer(ListSortDirection.Ascending, "FullPath"));

            // Subscribing each new row lets an IsEnabled toggle on any row refresh the header
            // checkbox and the status text.
            foreach (var file in files)
                file.PropertyChanged += FileObject_ViewModel_PropertyChanged;
            
            UpdateButtons();
        }

        private void FileObject_ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FileObjectViewModel.IsEnabled))
            {
                UpdateButtons();
                UpdateStatsAndWizard();
            }
        }

        private void UpdateStatsAndWizard()
        {
            string text = "";
            // With no callbacks both values are 0, which selects the "none selected" status text.
            long selectedFilesCount = SelectedFilesCountCallback?.Invoke() ?? 0;
            long selectedFilesLength = SelectedFilesLengthCallback?.Invoke() ?? 0;

            if (selectedFilesCount == 0)
            {
                text = Properties.Resources.RestoreDialog_SelectFiles_Status_None;
            }
            else
            {
                text = string.Format(Properties.Resources.SelectFiles_Status
                        , LibUI.Logic.Converter.PrettyNumberConverter(selectedFilesCount)
                        , LibUI.Logic.Converter.ConvertBytes(selectedFilesLength, 2)
                        );
            }

            LibUI.Support.TextBlockHelper.SetFormattedText(RestoreDialog_SelectFiles_Status, text);
            // The host is notified after every status update so its wizard buttons follow the
            // selection.
            UpdateWizardButtonsCallback?.Invoke();
        }

        private void FileObjectsDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (FileObjectsDataGrid.SelectedItem != null)
            {
                // A selection that is not a view model is ignored.
                if (!(FileObjectsDataGrid.SelectedItem is FileObjectViewModel vm))
                    return;

                if (vm.IsSpecialGoParent)
                {
                    GoParentFolder();
                }
                else
                {
                    if (vm.IsFolder)
                    {
                        // Only folders with children are opened; a double-click on a file or on an
                        // empty folder does nothing.
                        if (vm.ChildrenCount > 0)
                        {
                            ListFiles(vm.FileObject);
                        }
                    }
                }
            }
        }

        private void FileObjectsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void UpdateNavigationBar()
        {
        }

        private void UpdateButtons()
        {
            // The header shows the current folder's full path shortened with a limit of 60, or the
            // general header at the top level.
            Source.Header = CurrentFolder != null 
                ? (object)LibEngine.Support.PathEx.PathShortener(CurrentFolder.FullPath, 60) 
                : Properties.Resources.SelectFilesControl_Source_GeneralHeader;

            // Works out the tri-state header value: rows true,true give true; true,false give null
            // (mixed); an empty grid also leaves null.
            bool? enabledLast = null;

            foreach (FileObjectViewModel file in FileObjectsDataGrid.Items)
            {
                if (enabledLast == null)
                    enabledLast = file.IsEnabled;

                if (enabledLast != file.IsEnabled)
                {
                    enabledLast = null;
                    break;
                }
            }

            // The guard stops the Click path from treating this assignment as a user choice.
            UpdatingIsEnabledButton = true;
            FileObjectsDataGrid_IsEnabled.IsChecked = enabledLast;
            UpdatingIsEnabledButton = false;

        }

        /// <summary>
        /// Sets IsEnabled on every row shown in the grid, not on the whole tree; when a row raises
        /// PropertyChanged for IsEnabled, its handler refreshes the buttons and the status.
        /// </summary>
        private void SetAllFileObjects(bool enabled)
        {
            if (UpdatingIsEnabledButton)
                return;

            foreach (FileObjectViewModel file in FileObjectsDataGrid.Items)
            {
                file.IsEnabled = enabled;

                if (file.IsFolder)
                    foreach (var f in file.FileObject.Children.ToArray())
                        if (file.FullPath == f.Path)
                            file.IsEnabled = enabled;
            }
        }

        private void FileObjectsDataGrid_IsEnabled_Click(object sender, RoutedEventArgs e)
        {
            var clickedButton = e.Source as CheckBox;

            // A click that leaves the checkbox indeterminate is turned into unchecked, so clicking
            // from the mixed state turns every row off.
            if (!clickedButton.IsChecked.HasValue)
                clickedButton.IsChecked = false;

            SetAllFileObjects(clickedButton.IsChecked.Value);
            UpdateStatsAndWizard();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The "all files" option is chosen when the control loads.
            SelectFiles_AllFiles.IsChecked = true;
        }

        private void FileTreeDialog_GoParentFolder_Click(object sender, RoutedEventArgs e)
        {
            GoParentFolder();
        }

        /// <summary>
        /// At the top level CurrentFolder stays null and the roots are listed again; a folder whose
        /// Parent is null also goes back to the top level.
        /// </summary>
        private void GoParentFolder()
        {
            if (CurrentFolder != null)
                CurrentFolder = CurrentFolder.Parent;

            ListFiles(CurrentFolder);
        }

        private void SelectFiles_Group_ApplyChanged(object sender, RoutedEventArgs e)
        {
            UpdateDataGridStatus();
        }

        private void UpdateDataGridStatus()
        {
            // The grid can be edited only under the "only selected files" option; choosing "all
            // files" turns on every row of the current listing.
            FileObjectsDataGrid.IsEnabled = SelectFiles_OnlySelectedFiles.IsChecked == true;

            if (SelectFiles_AllFiles.IsChecked == true)
                SetAllFileObjects(true);
        }

        private void FileTreeDialog_CurrentFolder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GoParentFolder();
        }
    }

    /// <summary>
    /// Orders rows with ".." always first, then folders before files, then by the chosen column.
    /// The final sign flip also reverses the folder/file order, so in descending order files come
    /// before folders, while ".." stays on top because it returns early.
    /// </summary>
    public class FileObjectVMComparer : IComparer<FileObjectViewModel>
    {
        private string SortColumn { get; set; }
        private ListSortDirection Direction { get; set; }

        public FileObjectVMComparer(ListSortDirection direction, string sortColumn)
        {
            Direction = direction;
            SortColumn = sortColumn;
        }

        public int Compare(FileObjectViewModel a, FileObjectViewModel b)
        {
            if (a == null) throw new ArgumentNullException(nameof(a));
            if (b == null) throw new ArgumentNullException(nameof(b));

            if (a.IsSpecialGoParent && !b.IsSpecialGoParent)
                return -1;

            if (!a.IsSpecialGoParent && b.IsSpecialGoParent)
                return 1;

            if (a.IsSpecialGoParent && b.IsSpecialGoParent)
                return 0;

            int result = 0;
            if (a.IsFile && b.IsFolder)
                result = 1;
            else if (a.IsFolder && b.IsFile)
                result = -1;
            else
            {
                switch (SortColumn)
                {
                    case nameof(FileObjectViewModel.IsEnabled):
                        // Disabled rows sort before enabled ones in ascending order: enabled
                        // versus disabled gives 1.
                        result = a.IsEnabled == b.IsEnabled ? 0
                            : a.IsEnabled == true ? 1 
                            : b.IsEnabled == true ? -1
                            : 0;
                        break;
                    case nameof(FileObjectViewModel.ChildrenLength):
                        result = a.ChildrenLength == b.ChildrenLength ? 0
                          : a.ChildrenLength > b.ChildrenLength ? 1
                          : -1;
                        break;
                    case nameof(FileObjectViewModel.ChildrenCount):
                        result = a.ChildrenCount == b.ChildrenCount ? 0
                            : a.ChildrenCount > b.ChildrenCount ? 1
                            : -1;
                        break;
                    case nameof(FileObjectViewModel.LastWriteTime):
                        result = a.LastWriteTime == b.LastWriteTime ? 0 : a.LastWriteTime > b.LastWriteTime ? 1 : -1;
                        break;
                    default:
                        // Covers "FullPath" and any other column name with a case-sensitive
                        // invariant-culture comparison.
                        result = string.Compare(a.FullPath, b.FullPath, false, System.Globalization.CultureInfo.InvariantCulture);
                        break;
                }
            }
            // Descending order negates the result, for example 1 becomes -1.
            return Direction == ListSortDirection.Ascending ? result : result * -1;
        }
    }
}
