/*
 * Drives the main window. The constructor binds the job, backup set, file group and log
 * collections to their grids and hooks the callbacks of the child controls. Job changes are
 * written into AppConfig.Settings and saved, then the job collection is rebuilt and rescanned.
 * Scan and engine reports come back through Dispatcher.BeginInvoke, so the window's controls are
 * touched only on the UI thread. A run goes from StartRun to the engine, then to its finished
 * callback and on to RunFinished, with IsRunActive keeping the toolbar disabled in between.
 */
using MelsaRa.FileBackup.LibEngine;
using MelsaRa.FileBackup.LibEngine.BusinessLogic;
using MelsaRa.FileBackup.LibEngine.Configuration;
using MelsaRa.FileBackup.LibUI.Helper;
using MelsaRa.FileBackup.LibUI.Logic;
using MelsaRa.FileBackup.LibUI.UIElements;
using MelsaRa.FileBackup.WinApp.Dialogs;
using MelsaRa.FileBackup.WinApp.Licensing;
using MelsaRa.FileBackup.WinApp.UIElements;
using MelsaRa.FileBackup.WinApp.UIElements.Controls;
using MelsaRa.FileBackup.WinApp.ViewModels;
using MelsaRa.License.CommonLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MelsaRa.FileBackup.WinApp
{
    /// <summary>
    /// The program's window. Its parts are tabs without headers, switched from code: dashboard,
    /// backup jobs, a run's progress, the restore steps, settings, log and about. The tray icon
    /// shows and hides it.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// One view model per backup job, bound to BackupJobsDataGrid in the constructor. Its scan
        /// state drives the scan buttons and the dashboard totals.
        /// </summary>
        private readonly BackupJobViewModelCollection BackupJobsList = new BackupJobViewModelCollection();
        private readonly BackupSetListViewModelCollection BackupSetList = new BackupSetListViewModelCollection();
        private readonly LogEntryViewModelCollection LogList = new LogEntryViewModelCollection();
        private readonly FileGroupViewModelCollection FileGroupList = new FileGroupViewModelCollection();
        private readonly LicenseWrapper License = new LicenseWrapper();
        /// <summary>
        /// Built by ChooseFiles_Click from the chosen backup sets. It is null until then, which
        /// SelectedRestoreLength and UpdateRestoreButton check for.
        /// </summary>
        private FileObject RestoreTree;
        /// <summary>
        /// Replaced by a new instance each time files are chosen for a restore.
        /// </summary>
        private SelectFilesControl SelectFilesControl;
        /// <summary>
        /// Set in StartRun and cleared in the engine's finished callback; ShowTab reads it to keep
        /// the toolbar disabled during a run.
        /// </summary>
        private bool IsRunActive;

        public MainWindow()
        {
            InitializeComponent();
            // On the first start the EULA dialog was the first window and so became MainWindow;
            // the tray command needs this window there.
            Application.Current.MainWindow = this;
            ControlBase.HideTabControlHeader(MainTabControl);
            TrayIcon.Icon = System.Drawing.SystemIcons.Application;
            TrayIcon.ToolTipText = ProductVersion.ProductName;

            // These callbacks can be raised by scan work, so they queue their UI updates on the
            // dispatcher rather than touching controls directly.
            BackupJobsList.UpdateScanRunningCallback = () => Dispatcher.BeginInvoke(new Action(UpdateScanState));
            BackupJobsList.UpdateStats = () => Dispatcher.BeginInvoke(new Action(UpdateDashboard));
            BackupJobsList.InitListView(BackupJobsDataGrid);
            BackupSetList.InitListView(RestoreDataGrid);
            // The restore grid starts sorted by its first column, descending; Restore_Click
            // applies the same sort again after each reload.
            BackupSetListViewModelCollection.SortDataGrid(RestoreDataGrid, new[] { 0 }, ListSortDirection.Descending);
            FileGroupList.InitListView(FileGroupsDataGrid);

            AddFolderControl.AddFolderCallback = () => OpenBackupJobDialog(BackupJobDialog.EditType.AddFolder, null);
            // Each callback passes the add flag to BackupJobCollection, which changes the stored
            // jobs and returns those added. AddDefaultFolders then labels and scans them.
            AddFolderControl.AddLibraryFoldersCallback = add => AddDefaultFolders(BackupJobCollection.SetLibraryFolders(add));
            AddFolderControl.AddMediaFoldersCallback = add => AddDefaultFolders(BackupJobCollection.SetMediaFolders(add));
            AddFolderControl.AddAllFilesCallback = add => AddDefaultFolders(BackupJobCollection.SetAllFiles(add));
            TargetPathControl.CallAfterFinishedFunction = TargetPathFinished;
            // With AddPathToTargetDevice set, the restore path is a folder below the drive's root;
            // otherwise it is the root itself.
            RestoreDriveControl.DriveSelectedCallback = drive => RestorePath.Text = AppConfig.Settings.AddPathToTargetDevice
                ? Path.Combine(drive.Name, Properties.Resources.SelectDrive_PathToAddToDevice_Restore) : drive.Name;
            // The drive control compares free space with the total size of the files chosen in
            // RestoreTree.
            RestoreDriveControl.GetRequiredFreeDiskSpaceCallback = SelectedRestoreLength;

            About_ProductName.Text = ProductVersion.ProductName;
            About_Version.Text = ProductVersion.VersionStringComplete;
            About_Copyright.Text = ProductVersion.Copyright;
            // Starts on the dashboard, and sets the scan buttons before the first scan begins in
            // Window_Loaded.
            ShowTab(Tab_Dashboard);
            UpdateScanState();
        }

        #region window, tray and licence

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            // SourceInitialized is the first point at which the window has a native handle, so the
            // saved placement can be applied before the window is shown. StartInBackground makes
            // it open minimised.
            this.SetPlacement(AppConfig.Settings.WindowPlacement, AppConfig.StartInBackground);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The licence is read locally and then checked remotely, and all jobs get their first
            // scan once the window is loaded.
            LicenseUpdate(true);
            BackupJobsList.RunScan(null);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The placement is read here, while the window still exists, and saved before the tray
            // icon is disposed.
            ProgressHost.Content = null;
            BackupJobsList.CancelScan();
            AppConfig.Settings.WindowPlacement = this.GetPlacement();
            AppConfig.Save(false);
            TrayIcon.Dispose();
        }

        /// <summary>
        /// Hides a shown window to the tray, or brings a hidden or minimised one back.
        /// </summary>
        public void ToggleVisibility()
        {
            // A minimised window counts as hidden. For example, a tray click on a minimised window
            // restores it instead of hiding it.
            if (IsVisible && WindowState != WindowState.Minimized)
            {
                Hide();
            }
            else
            {
                Show();
                // Show alone would leave a minimised window minimised; setting Normal and calling
                // Activate bring it to the front.
                WindowState = WindowState.Normal;
                Activate();
            }
        }

        private void Menu_OpenApp_Click(object sender, RoutedEventArgs e)
        {
            // Opening only ever shows the window; the guard keeps ToggleVisibility from hiding a
            // window that is already shown.
            if (!IsVisible || WindowState == WindowState.Minimized)
            {
                ToggleVisibility();
            }
        }

        private void Menu_Exit_Click(object sender, RoutedEventArgs e)
        {
            // Close runs Window_Closing, which saves the settings and disposes the tray icon.
            Close();
        }

        /// <summary>
        /// Reads the licence, asking the server off the UI thread when checkRemote, and shows its
        /// state in the title and the About part.
        /// </summary>
        public void LicenseUpdate(bool checkRemote)
        {
            // The local check runs synchronously, so the title is right at once. The remote result
            // may replace it later.
            ShowLicense(SafeLicenseCall(License.CheckLicenseLocal));
            if (checkRemote)
            {
                // ValidateLicense runs on the thread pool. SafeLicenseCall catches its exceptions,
                // so t.Result does not throw, and the result is shown on the UI thread through the
                // dispatcher.
                Task.Run(() => SafeLicenseCall(License.ValidateLicense)).ContinueWith(t => Dispatcher.BeginInvoke(new Action(() => ShowLicense(t.Result))));
            }
        }

        /// <summary>
        /// Any exception is logged and turned into null, which ShowLicense shows the same way as an
        /// invalid licence.
        /// </summary>
        private static TorsaVexResult SafeLicenseCall(Func<TorsaVexResult> call)
        {
            try
            {
                return call();
            }
            catch (Exception ex)
            {
                Globals.Log?.Error(string.Format(Properties.Resources.MainWindow_LicenseCheckError_Text, ex.Message));
                return null;
            }
        }

        private void ShowLicense(TorsaVexResult license)
        {
            bool isValid = license != null && license.IsLicenseValid;
            Title = isValid ? ProductVersion.ProductName : string.Format(Properties.Resources.App_Title_UnregisteredTrial, ProductVersion.ProductName);
            About_LicenseState.Text = string.Format(Properties.Resources.About_LicenseType, isValid ? Properties.Resources.About_LicenseType_Perpetual : Properties.Resources.About_LicenseType_None);
            RegisterButton.Visibility = isValid ? Visibility.Collapsed : Visibility.Visible;
            RevokeButton.Visibility = isValid ? Visibility.Visible : Visibility.Collapsed;
            // The update notice follows AppConfig.UpdateAvailable whatever the licence result is,
            // and is refreshed on every licence display.
            var updateVisibility = AppConfig.UpdateAvailable ? Visibility.Visible : Visibility.Collapsed;
            UpdateAvailableStatus.Visibility = updateVisibility;
            About_UpdateAvailable.Visibility = updateVisibility;
        }

        private void Register_Click(object sender, RoutedEventArgs e)
        {
            new RegWizardWrapper().LaunchRegWizard(this, License);
        }

        private void Revoke_Click(object sender, RoutedEventArgs e)
        {
            // Only Yes continues; No or closing the box leaves the licence untouched.
            if (MessageBoxEx.Show(Properties.Resources.About_LicenseRevoke_Msg_Text, Properties.Resources.About_LicenseRevoke_Msg_Title, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }
            try
            {
                License.RevokeLicense();
                Globals.Log?.Info(Properties.Resources.About_LicenseRevoke_Msg_Log, FingerPrint.MachineID);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(string.Format(Properties.Resources.MainWindow_LicenseCheckError_Text, ex.Message), Properties.Resources.MainWindow_LicenseCheckError_Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Runs after both success and failure, and reads only the local state, so the display
            // matches without asking the server.
            LicenseUpdate(false);
        }

        private void Update_Click(object sender, RoutedEventArgs e) => Browser.OpenBrowser(ProductVersion.UpdateURI);
        private void Home_Link_Click(object sender, RoutedEventArgs e) => Browser.OpenBrowser(ProductVersion.HomeURI);
        private void Help_Link_Click(object sender, RoutedEventArgs e) => Browser.OpenBrowser(ProductVersion.OnlineHelpURI);
        private void EULA_Link_Click(object sender, RoutedEventArgs e) => new EULADialog(true).ShowDialog();

        #endregion

        #region navigation and dashboard

        private void ShowTab(TabItem tab)
        {
            tab.IsSelected = true;
            // Every tab switch applies the toolbar state again, so moving between tabs during a
            // run keeps the toolbar disabled.
            Toolbar.IsEnabled = !IsRunActive;
            if (tab == Tab_Dashboard)
            {
                UpdateDashboard();
            }
        }

        private void Home_Click(object sender, RoutedEventArgs e) => ShowTab(Tab_Dashboard);
        private void BackupJobs_Click(object sender, RoutedEventArgs e) => ShowTab(Tab_BackupJobs);
        private void About_Click(object sender, RoutedEventArgs e) => ShowTab(Tab_About);

        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            // The backup sets are read again each time the restore part opens, then sorted again
            // as at startup.
            BackupSetList.Update(reloadBackupItems: true);
            BackupSetListViewModelCollection.SortDataGrid(RestoreDataGrid, new[] { 0 }, ListSortDirection.Descending);
            ShowTab(Tab_Restore);
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            // The excluded folders and file groups are refreshed from the settings each time the
            // settings part opens.
            ExcludedFoldersControl.Update();
            FileGroupList.Update();
            ShowTab(Tab_Settings);
        }

        private void Log_Click(object sender, RoutedEventArgs e) => ShowLog(AppConfig.AppLogFilename);

        private void ShowLog(string logFilename)
        {
            ShowTab(Tab_Log);
            // The grid is bound again on each call, so the progress control's ShowLog can show a
            // different log file in the same part.
            LogList.InitListView(LogDataGrid, logFilename);
        }

        private void UpdateDashboard()
        {
            // Only enabled jobs count, and a job whose counts are still null adds zero. Example:
            // jobs with 3 and null changed files give a count of 3.
            var enabledJobs = BackupJobsList.Where(j => j.IsEnabled).ToList();
            long count = enabledJobs.Sum(j => j.ChangedFilesCount ?? 0);
            long length = enabledJobs.Sum(j => j.ChangedFilesLength ?? 0);
            // A count of 0 shows a fixed text, 1 shows only the size, and more show both the count
            // and the size.
            BackupDashboardItem.Text1 = count == 0 ? Properties.Resources.MainWindow_Dashboard_BackupCount_0
                : count == 1 ? string.Format(Properties.Resources.MainWindow_Dashboard_BackupCount_1, Converter.ConvertBytes(length))
                : string.Format(Properties.Resources.MainWindow_Dashboard_FolderCount_N, Converter.PrettyNumberConverter(count), Converter.ConvertBytes(length));

            int backups = BackupSetList.Count;
            RestoreDashboardItem.Text1 = backups == 0 ? Properties.Resources.MainWindow_Dashboard_RestoreCount_0
                : backups == 1 ? Properties.Resources.MainWindow_Dashboard_RestoreCount_1
                : string.Format(Properties.Resources.MainWindow_Dashboard_RestoreCount_N, backups);
            // Max over CreationTime is reached only when backups is above zero, so it never runs
            // on an empty list.
            RestoreDashboardItem.Text2 = backups == 0 ? Properties.Resources.MainWindow_Dashboard_RestoreExplanation_NoBackupAvailable
                : string.Format(Properties.Resources.MainWindow_Dashboard_RestoreExplanation_Template, BackupSetList.Max(s => s.CreationTime).ToString("f"));

            TargetDashboardItem.TargetPath = string.Format(Properties.Resources.Dashboard_TargetPath_Template, AppConfig.Settings.Target.Path);

            // Max over nullable dates skips nulls and returns null when no visible job has run,
            // which shows the "never" text.
            DateTime? lastRun = AppConfig.Settings.BackupJobs.Where(j => j.Visible).Max(j => j.DateLastRun);
            SchedulingDashboardItem.Text1 = string.Format(Properties.Resources.Settings_LastRun_Template, lastRun.HasValue ? lastRun.Value.ToString("f") : Properties.Resources.Settings_LastRun_Never);
        }

        private void BackupDashboardItem_AddClick(object sender, RoutedEventArgs e) => RunBackup();
        private void RestoreDashboardItem_AddClick(object sender, RoutedEventArgs e) => Restore_Click(sender, e);
        private void SchedulingDashboardItem_AddClick(object sender, RoutedEventArgs e) => ShowTab(Tab_BackupJobs);

        private void TargetDashboardItem_AddClick(object sender, RoutedEventArgs e)
        {
            Settings_Click(sender, e);
            // Settings_Click first refreshes and shows the settings; then the target sub-tab is
            // selected inside them.
            Tab_Settings_Target.IsSelected = true;
        }

        /// <summary>
        /// A new target holds other backups: the list is read again and every job rescanned.
        /// </summary>
        private void TargetPathFinished(bool saved)
        {
            // A cancelled target change only goes back to the dashboard, keeping the current lists
            // and scan results.
            if (saved)
            {
                BackupSetList.Update(reloadBackupItems: true);
                BackupJobsList.RunScan(null);
            }
            ShowTab(Tab_Dashboard);
        }

        #endregion

        #region backup jobs

        private void UpdateScanState()
        {
            // While any job scans, Scan and the dashboard backup item are disabled and Cancel is
            // enabled; the reverse holds once all scans end.
            bool scanRunning = BackupJobsList.Any(j => j.IsScanRunning);
            ScanWaitProgress.Visibility = scanRunning ? Visibility.Visible : Visibility.Collapsed;
            ScanButton.IsEnabled = !scanRunning;
            CancelScanButton.IsEnabled = scanRunning;
            BackupDashboardItem.IsEnabled = !scanRunning;
            bool selected = BackupJobsDataGrid.SelectedItems.Count > 0;
            // Edit needs exactly one selected row, while Remove works on any number above zero.
            EditJobButton.IsEnabled = BackupJobsDataGrid.SelectedItems.Count == 1;
            RemoveJobButton.IsEnabled = selected;
            // Called after each scan report and selection change, so the dashboard totals follow
            // the latest scan.
            UpdateDashboard();
        }

        private void BackupJobsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e) => UpdateScanState();
        private void BackupJobsFilter_TextChanged(object sender, TextChangedEventArgs e) => BackupJobsList.SetFilter(BackupJobsFilter.Text);
        private void Scan_Click(object sender, RoutedEventArgs e) => BackupJobsList.RunScan(null);
        private void CancelScan_Click(object sender, RoutedEventArgs e) => BackupJobsList.CancelScan();
        private void AddFile_Click(object sender, RoutedEventArgs e) => OpenBackupJobDialog(BackupJobDialog.EditType.AddFile, null);

        private void AddFolderToggle_Checked(object sender, RoutedEventArgs e)
        {
            // The control's options are refreshed each time the toggle is checked.
            AddFolderControl.Update();
        }

        private void EditJob_Click(object sender, RoutedEventArgs e)
        {
            if (BackupJobsDataGrid.SelectedItem is BackupJobViewModel vm)
            {
                OpenBackupJobDialog(vm.IsFile ? BackupJobDialog.EditType.EditFile : BackupJobDialog.EditType.EditFolder, vm);
            }
        }

        private void OpenBackupJobDialog(BackupJobDialog.EditType editType, BackupJobViewModel vm)
        {
            // The add-folder toggle is unchecked before the modal dialog opens.
            AddFolderToggle.IsChecked = false;
            var dialog = new BackupJobDialog(editType, vm) { UpdateFuncCallback = BackupJobDialogFinished };
            dialog.ShowDialog();
        }

        /// <summary>
        /// A new job gets an ID and goes into the settings; an edited one replaces its stored job
        /// and its row. Both are saved, then scanned.
        /// </summary>
        private void BackupJobDialogFinished(BackupJobViewModel vm, BackupJobDialog.EditType editType)
        {
            BackupJob job = vm.BackupJob;
            // Both new and edited jobs get a new modification time.
            job.DateLastModified = DateTime.Now;
            if (editType == BackupJobDialog.EditType.AddFile || editType == BackupJobDialog.EditType.AddFolder)
            {
                // A new job gets a fresh ID and a source type that follows the edit type: AddFile
                // gives File, AddFolder gives Folder.
                job.ID = Guid.NewGuid();
                job.SourceType = editType == BackupJobDialog.EditType.AddFile ? BackupJob.Type.File : BackupJob.Type.Folder;
                job.DateCreated = DateTime.Now;
                job.Comment = Properties.Resources.AddFolder_Manual_Comment;
                AppConfig.Settings.BackupJobs.Add(job);
                AppConfig.Save(true);
                // The grid is rebuilt before the scan, so the new job has a row whose scan can
                // run.
                BackupJobsList.Update();
                BackupJobsList.RunScan(job.Source);
            }
            else
            {
                // Stored jobs are matched by ID. If the job is no longer stored, nothing is saved
                // or scanned, and UpdateScanState is skipped too.
                int index = AppConfig.Settings.BackupJobs.FindIndex(j => j.ID == job.ID);
                if (index < 0)
                {
                    return;
                }
                AppConfig.Settings.BackupJobs[index] = job;
                AppConfig.Save(true);
                BackupJobsList.UpdateBackupJobItem(vm);
                // Only this job's old counts are cleared and it is scanned again; the other jobs
                // keep their results.
                vm.ResetChangedFiles();
                vm.ScanForChangedFiles();
            }
            UpdateScanState();
        }

        private void RemoveJob_Click(object sender, RoutedEventArgs e)
        {
            // Copied to a list, so the selection can change while the jobs are hidden.
            var selected = BackupJobsDataGrid.SelectedItems.Cast<BackupJobViewModel>().ToList();
            string question = selected.Count == 1 ? Properties.Resources.Remove_1Item_Msg : string.Format(Properties.Resources.Remove_nItems_Msg, selected.Count);
            // An empty selection returns before any question is shown. Example: three rows ask
            // with the plural text and the number 3.
            if (selected.Count == 0 || MessageBoxEx.Show(question, Properties.Resources.Remove_Items_Title, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }
            foreach (var vm in selected)
            {
                // Hidden, not deleted, so its backups stay in the restore list.
                vm.CancelScan();
                // Its scan is cancelled first, so no report arrives for a job that has left the
                // grid.
                vm.BackupJob.Visible = false;
            }
            // One save covers all the removed jobs, and the grid is then rebuilt without them.
            AppConfig.Save(true);
            BackupJobsList.Update();
            UpdateScanState();
        }

        /// <summary>
        /// After AddFolderControl added or removed ready-made jobs: the grid is rebuilt and the
        /// added jobs scanned.
        /// </summary>
        private void AddDefaultFolders(List<BackupJob> addedJobs)
        {
            // Jobs without a comment are labelled as added automatically; jobs that already have
            // one keep it.
            foreach (var job in addedJobs.Where(j => string.IsNullOrEmpty(j.Comment)))
            {
                job.Comment = Properties.Resources.AddFolder_Automatic_Comment;
            }
            BackupJobsList.Update();
            foreach (var job in addedJobs)
            {
                // Each added job is scanned by its own source path once the rebuilt grid holds it.
                BackupJobsList.RunScan(job.Source);
            }
            UpdateScanState();
        }

        #endregion

        #region runs

        private void RunBackup()
        {
            // No run starts while any job is still scanning. UpdateScanState also disables the
            // dashboard item then, and this covers every other caller.
            if (BackupJobsList.Any(j => j.IsScanRunning))
            {
                return;
            }
            string target = BackupJob.TargetPath;
            if (!FileOperations.IsPathValid(target))
            {
                MessageBoxEx.Show(string.Format(Properties.Resources.Backup_MissingDrive_Msg_Text, target), Properties.Resources.Backup_MissingDrive_Msg_Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                // With no valid target, the user is sent straight to the target settings instead
                // of starting a run.
                TargetDashboardItem_AddClick(this, null);
                return;
            }
            // Only visible and enabled jobs run, so removed (hidden) jobs are skipped. The list is
            // fixed now, before the run begins.
            var jobs = AppConfig.Settings.BackupJobs.Where(j => j.Visible && j.Enabled).ToList();
            Globals.Log?.Info(Properties.Resources.Log_RunBackup);
            StartRun(ProgressControl.ViewType.Backup, engine => engine.RunBackup(jobs));
        }

        /// <summary>
        /// Shows a new ProgressControl for the run and hands it the engine; the engine's reports
        /// reach it on the UI thread.
        /// </summary>
        private void StartRun(ProgressControl.ViewType viewType, Func<Engine, Task> run)
        {
            // Each run gets its own engine and progress control; the ProgressHost content is
            // replaced by the new one.
            var engine = new Engine();
            var progressControl = new ProgressControl
            {
                WorkerEngine = engine,
                ShowLog = ShowLog,
                CallAfterFinishedFunction = RunFinished
            };
            // Engine reports are queued on the dispatcher before they reach the progress control.
            engine.ProgressCallback = status => Dispatcher.BeginInvoke(new Action(() => progressControl.UpdateStatus(status)));
            // On finish, the flag and toolbar are reset, the end is logged, the backup sets and
            // jobs are reloaded and rescanned, and only then is the progress control told the run
            // ended.
            engine.FinishedCallback = cancelled => Dispatcher.BeginInvoke(new Action(() =>
            {
                IsRunActive = false;
                Toolbar.IsEnabled = true;
                Globals.Log?.Info(viewType == ProgressControl.ViewType.Backup
                    ? (cancelled ? Properties.Resources.Log_BackupCanceledByUser : Properties.Resources.Log_BackupFinished)
                    : (cancelled ? Properties.Resources.Log_RestoreCanceledByUser : Properties.Resources.Log_RestoreFinished));
                BackupSetList.Update(reloadBackupItems: true);
                BackupJobsList.Update();
                BackupJobsList.RunScan(null);
                progressControl.FinishRun(cancelled);
            }));
            // IsRunActive is set before ShowTab, so the toolbar is disabled as the progress tab
            // appears.
            progressControl.Init(viewType);
            ProgressHost.Content = progressControl;
            IsRunActive = true;
            ShowTab(Tab_Progress);
            // The task from run is not awaited here; the end of the run is seen only through
            // FinishedCallback.
            run(engine);
        }

        /// <summary>
        /// Shuts the computer down when the run asked for it; otherwise OK goes back to the
        /// dashboard. The jobs are rescanned and the backups read again when the run finishes.
        /// </summary>
        private void RunFinished(bool finished, bool shutdown)
        {
            if (shutdown)
            {
                Globals.Log?.Info("Shutting down the computer after the run");
                // Starts the Windows shutdown command, which powers off after a 60-second delay,
                // without a console window.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("shutdown", "/s /t 60") { UseShellExecute = false, CreateNoWindow = true });
                return;
            }
            ShowTab(Tab_Dashboard);
        }

        #endregion

        #region restore

        private void RestoreFilter_TextChanged(object sender, TextChangedEventArgs e) => BackupSetList.SetFilter(RestoreFilter.Text);

        private void RestoreDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Choosing files needs a selected backup set row, whether a date root or a single set.
            ChooseFilesButton.IsEnabled = RestoreDataGrid.SelectedItem is BackupSetViewModel;
        }

        /// <summary>
        /// Builds the restore tree of the chosen date's sets and lets the user pick its files.
        /// </summary>
        private void ChooseFiles_Click(object sender, RoutedEventArgs e)
        {
            if (!(RestoreDataGrid.SelectedItem is BackupSetViewModel row))
            {
                return;
            }
            // A root row stands for a date, and its children hold that date's sets; any other row
            // gives just its own set.
            var sets = row.IsRoot ? row.Children.Cast<BackupSetViewModel>().Select(c => c.BackupSet) : new[] { row.BackupSet };
            RestoreTree = FileObject.CreateRestoreTree(sets);
            SelectFilesControl = new SelectFilesControl
            {
                SelectedFilesCountCallback = () => RestoreTree.ChildrenCountEnabled,
                SelectedFilesLengthCallback = SelectedRestoreLength,
                UpdateWizardButtonsCallback = () => RestoreNextButton.IsEnabled = RestoreTree.ChildrenCountEnabled > 0
            };
            // The control is placed in its host before Init fills it with the tree.
            SelectFilesHost.Content = SelectFilesControl;
            SelectFilesControl.Init(RestoreTree);
            ShowTab(Tab_RestoreSelectFiles);
        }

        private long SelectedRestoreLength()
        {
            // A null tree gives 0, so the drive control can ask for a size before any files are
            // chosen.
            return RestoreTree == null ? 0 : RestoreTree.GetEnabledFiles().Sum(f => f.Length);
        }

        private void RestoreNext_Click(object sender, RoutedEventArgs e)
        {
            // Checked again on entry, since the file selection may have changed since the last
            // visit.
            UpdateRestoreButton();
            ShowTab(Tab_RestoreTarget);
        }

        private void RestoreTargetBack_Click(object sender, RoutedEventArgs e) => ShowTab(Tab_RestoreSelectFiles);

        private void RestoreBrowse_Click(object sender, RoutedEventArgs e)
        {
            // A cancelled dialog leaves the typed path as it is.
            if (FileDialogs.BrowseForFolder(out string folder))
            {
                RestorePath.Text = folder;
            }
        }

        private void RestorePath_TextChanged(object sender, TextChangedEventArgs e) => UpdateRestoreButton();

        private void UpdateRestoreButton()
        {
            // Restore needs a valid path, a built tree and at least one selected file.
            RunRestoreButton.IsEnabled = FileOperations.IsPathValid(RestorePath.Text) && RestoreTree != null && RestoreTree.ChildrenCountEnabled > 0;
        }

        private void RunRestore_Click(object sender, RoutedEventArgs e)
        {
            // The path and tree are read into locals before the run starts, and the run uses those
            // values.
            string restoreFolder = RestorePath.Text;
            FileObject restoreTree = RestoreTree;
            Globals.Log?.Info(Properties.Resources.Log_RunRestore);
            StartRun(ProgressControl.ViewType.Restore, engine => engine.RunRestore(restoreTree, restoreFolder));
        }

        #endregion

        #region settings

        private void FileGroupsDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Only committed edits are saved. BeginInvoke delays the save until the edited value
            // has been written to the bound item, because CellEditEnding is raised before that.
            if (e.EditAction == DataGridEditAction.Commit)
            {
                Dispatcher.BeginInvoke(new Action(() => AppConfig.Save(true)));
            }
        }

        #endregion
    }
}
