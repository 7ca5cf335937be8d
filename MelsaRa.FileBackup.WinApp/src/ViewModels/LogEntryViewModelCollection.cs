/*
 * Loads the entries of one log file into a DataGrid. InitListView binds the grid, stores the file
 * name, loads the entries and scrolls. Update can be called again later to reread the same file.
 */
using MelsaRa.FileBackup.LibEngine.Configuration;
using MelsaRa.FileBackup.LibEngine.Logic;
using MelsaRa.FileBackup.LibEngine.Support;
using MelsaRa.FileBackup.LibEngine.ViewModel;
using MelsaRa.Shared.LibUI.WinSys;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace MelsaRa.FileBackup.WinApp.ViewModels
{
    public class LogEntryViewModelCollection : ObservableCollection<LogEntryViewModel>
    {
        private string LogFilename = "";

        private List<LogEntry> LogEntries = new List<LogEntry>();

        private DataGrid LogDataGrid;


        public void InitListView(DataGrid logDataGrid, string logFilename)
        {
            if (logDataGrid == null)
            {
                throw new ArgumentNullException("logDataGrid");
            }

            LogDataGrid = logDataGrid;
            LogDataGrid.ItemsSource = this;

            LogFilename = logFilename;
            Update();
            ScrollIntoView();
        }

        public void Update()
        {
            using (WaitCursor waitCursor = new WaitCursor())
            {
                // Both the entry list and the rows are cleared before reading; the list is then
                // replaced by what LogReader returns, and each entry gets one row.
                LogEntries.Clear();
                Clear();
                LogEntries = LogReader.GetLogEntries(LogFilename);

                foreach (LogEntry logEntry in LogEntries)
                {
                    LogEntryViewModel item = new LogEntryViewModel(logEntry);
                    Add(item);
                }
            }
        }

        private void ScrollIntoView()
        {
            // Scrolling is skipped when the grid is hidden or empty. Otherwise the grid keeps a
            // selected row in view, and with no selection it scrolls to the last row.
            if (LogDataGrid.IsVisible)
            {
                if (LogDataGrid.Items.Count > 0)
                {
                    if (LogDataGrid.SelectedItem != null)
                    {
                        LogDataGrid.ScrollIntoView(LogDataGrid.SelectedItem);
                    }
                    else
                    {
                        LogDataGrid.ScrollIntoView(LogDataGrid.Items[LogDataGrid.Items.Count - 1]);
                    }
                }
            }
        }
    }
}
