/*
 * Shows the progress and outcome of one backup or restore run in one of two tabs, chosen by Init,
 * which also starts that tab's animation. During the run the caller passes ProgressStatus
 * snapshots to UpdateStatus, which keeps the latest, binds it as a view model and moves the bar by
 * the share of successfully copied files. FinishRun then builds the result header, totals and log
 * hints from that stored snapshot, so a non-null UpdateStatus call must come first. While the run
 * is live, the cancel button pauses the engine to ask for confirmation; after the finish it acts
 * as an OK button that hands back through CallAfterFinishedFunction.
 */
using MelsaRa.FileBackup.LibEngine;
using MelsaRa.FileBackup.LibEngine.BusinessLogic;
using MelsaRa.FileBackup.LibEngine.Configuration;
using MelsaRa.FileBackup.WinApp.Dialogs;
using MelsaRa.FileBackup.WinApp.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MelsaRa.FileBackup.WinApp.UIElements.Controls {
    /// <summary>
    /// Interaction-Logik für ProgressControl.xaml
    /// </summary>
    public partial class ProgressControl : UserControl {
        public enum ViewType {
            Backup,
            Restore
        }

        public Engine WorkerEngine { get; set; }
        /// <summary>
        /// Latest non-null snapshot from UpdateStatus; the finish methods, the log buttons and the
        /// open-folder button all read from it.
        /// </summary>
        private ProgressStatus LastProgressStatus;
        private ViewType View { get; set; } = ViewType.Backup;
        /// <summary>
        /// Called with (true, true) when an uncancelled run ends with the shutdown box checked, and
        /// with (true, false) when OK is pressed after the finish; what the flags mean is left to
        /// the caller.
        /// </summary>
        public Action<bool, bool> CallAfterFinishedFunction { get; set; }
        /// <summary>
        /// Receives the last snapshot's log file name when either show-log button is clicked.
        /// </summary>
        public Action<string> ShowLog { get; set; }
        /// <summary>
        /// Once set, the cancel button's next click closes via CallAfterFinishedFunction instead of
        /// cancelling; nothing here resets it.
        /// </summary>
        private bool Finished;

        public ProgressControl() {
            InitializeComponent();
        }

        /// <summary>
        /// Sets View, which UpdateStatus, Finish and CancelButton_Click all branch on. The
        /// open-folder button is collapsed until a restore finishes without being cancelled.
        /// </summary>
        public void Init(ViewType runType) {
            ControlBase.HideTabControlHeader(Tab_Control);
            View = runType;
            Restore_OpenTargetFolderButton.Visibility = Visibility.Collapsed;
            switch (View) {
                case ViewType.Backup:
                    Tab_Backup.IsSelected = true;
                    Backup_Video.Start();
                    break;
                case ViewType.Restore:
                    Tab_Restore.IsSelected = true;
                    Restore_Video.Start();
                    break;
            }
        }

        private void Finish(bool cancelled) {
            switch (View) {
                case ViewType.Backup:
                    Finish_Backup(cancelled);
                    break;
                case ViewType.Restore:
                    Finish_Restore(cancelled);
                    break;
            }
        }

        private void Finish_Backup(bool cancelled) {
            // Any file with the Error copy result counts as an error; together with cancellation
            // this picks the header text and turns it red instead of green.
            bool hasErrors = LastProgressStatus.Files[FileObject.CopyResult.Error].Count > 0;
            if (cancelled) {
                Backup_Header.Text = Properties.Resources.ProgressDialog_Header_Backup_Cancelled;
            } else if (hasErrors) {
                Backup_Header.Text = Properties.Resources.ProgressDialog_Header_Backup_FinishedWithErrors;
            } else {
                Backup_Header.Text = Properties.Resources.ProgressDialog_Header_Backup_Finished;
            }
            // The log button and hint are only updated when app logging is on; otherwise they keep
            // their current visibility.
            if (AppConfig.Settings.AppLogEnabled) {
                UpdateHintAndButtonForLog();
            }
            Backup_Header.Foreground = cancelled || hasErrors ? System.Windows.Media.Brushes.Red :  System.Windows.Media.Brushes.Green;
            // With zero files in total, a fixed "no files changed" text replaces the view model's
            // totals, and the failure summary is blanked.
            if (LastProgressStatus.TotalFiles.Count == 0) {
                Backup_Header_Total.Text = Properties.Resources.ProgressDialog_Backup_Total_NoFilesChanged;
                Backup_Header_Failed_Summary.Text = "";
            } else {
                ProgressStatusVM pStatus = new ProgressStatusVM(LastProgressStatus);
                Backup_Header_Total.Text = pStatus.ProgressStatusText_Backup_Total;
                Backup_Header_Failed_Summary.Text = pStatus.ProgressStatusText_Backup_Failed_Summary;
            }
            Backup_Video.Stop();
            // Forces the bar to 100 even when UpdateStatus, which counts only successes, left it
            // lower after failures or a cancel.
            Backup_ProgressBar.Value = 100;
            Backup_ShowTextControls(false);
            Backup_CancelButton.IsEnabled = true;
            // Re-enabled and relabelled OK; because Finished is set just below, the next click
            // goes to CallAfterFinishedFunction.
            Backup_CancelButton.Content = Properties.Resources.Button_OK;
            Finished = true;
            // Only an uncancelled run with the shutdown box checked hands on immediately.
            // Otherwise the checkbox is hidden and the control waits for the OK click.
            if (!cancelled && Backup_ShutdownAfterFinished.IsChecked == true) {
                CallAfterFinishedFunction?.Invoke(true, true);
            } else {
                Backup_ShutdownAfterFinished.Visibility = Visibility.Hidden;
            }
        }

        private void Backup_ShowTextControls(bool enable) {
            Visibility visibility = enable ? Visibility.Visible : Visibility.Hidden;
            Backup_SourcePath_Text.Visibility = visibility;
            Backup_SourceFileName_Text.Visibility = visibility;
            Backup_TimeRemaining_Text.Visibility = visibility;
            Backup_ItemsRemaining_Text.Visibility = visibility;
        }

        /// <summary>
        /// Mirrors Finish_Backup for the restore tab. The one addition is the open-target-folder
        /// button, shown unless the run was cancelled.
        /// </summary>
        private void Finish_Restore(bool cancelled) {
            Restore_Header.Text = cancelled ? Properties.Resources.ProgressDialog_Header_Restore_Cancelled : Properties.Resources.ProgressDialog_Header_Restore_Finished;
            bool hasErrors = LastProgressStatus.Files[FileObject.CopyResult.Error].Count > 0;
            if (cancelled) {
                Restore_Header.Text = Properties.Resources.ProgressDialog_Header_Restore_Cancelled;
            } else if (hasErrors) {
                Restore_Header.Text = Properties.Resources.ProgressDialog_Header_Restore_FinishedWithErrors;
            } else {
                Restore_Header.Text = Properties.Resources.ProgressDialog_Header_Restore_Finished;
            }
            if (AppConfig.Settings.AppLogEnabled) {
                UpdateHintAndButtonForLog();
            }
            Restore_Header.Foreground = cancelled || hasErrors ? System.Windows.Media.Brushes.Red : System.Windows.Media.Brushes.Green;
            if (LastProgressStatus.TotalFiles.Count == 0) {
                Restore_Header_Total.Text = Properties.Resources.ProgressDialog_Restore_Total_NoFilesRestored;
                Restore_Header_Failed_Summary.Text = "";
            } else {
                ProgressStatusVM pStatus = new ProgressStatusVM(LastProgressStatus);
                Restore_Header_Total.Text = pStatus.ProgressStatusText_Restore_Total;
                Restore_Header_Failed_Summary.Text = pStatus.ProgressStatusText_Restore_Failed_Summary;
            }
            Restore_Video.Stop();
            Restore_ProgressBar.Value = 100;
            Restore_ShowTextControls(false);
            Restore_CancelButton.IsEnabled = true;
            Restore_CancelButton.Content = Properties.Resources.Button_OK;
            if (!cancelled) {
                Restore_OpenTargetFolderButton.Visibility = Visibility.Visible;
            }
            Finished = true;
            if (!cancelled && Restore_ShutdownAfterFinished.IsChecked == true) {
                CallAfterFinishedFunction?.Invoke(true, true);
            } else {
                Restore_ShutdownAfterFinished.Visibility = Visibility.Hidden;
            }
        }

        private void Restore_ShowTextControls(bool enable) {
            Visibility visibility = enable ? Visibility.Visible : Visibility.Hidden;
            Restore_SourcePath_Text.Visibility = visibility;
            Restore_SourceFileName_Text.Visibility = visibility;
            Restore_TimeRemaining_Text.Visibility = visibility;
            Restore_ItemsRemaining_Text.Visibility = visibility;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e) {
            // While the run is live, the button is disabled during the yes/no question and the
            // engine is paused. "No" resumes the engine and re-enables the button; "Yes" resumes
            // and then cancels.
            if (!Finished) {
                EnableCancelButton(false);
                string question = null;
                string caption = null;
                if (View == ViewType.Backup) {
                    question = Properties.Resources.ProgressDialog_Backup_Cancel_AreYouSure;
                    caption = Properties.Resources.ProgressDialog_Backup_Cancel_AreYouSure_Title;
                } else if (View == ViewType.Restore) {
                    question = Properties.Resources.ProgressDialog_Restore_Cancel_AreYouSure;
                    caption = Properties.Resources.ProgressDialog_Restore_Cancel_AreYouSure_Title;
                }
                // The question stays null only if View is neither value, and then the run is
                // cancelled without asking.
                if (question != null && caption != null) {
                    WorkerEngine.Pause();
                    MessageBoxResult result = MessageBoxEx.Show(question, caption, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.No) {
                        WorkerEngine.Continue();
                        EnableCancelButton(true);
                        return;
                    }
                }
                // Continue undoes the Pause above before Cancel is requested; the button stays
                // disabled until Finish_Backup or Finish_Restore re-enables it.
                WorkerEngine.Continue();
                WorkerEngine.Cancel();
            } else {
                // After the finish the button reads OK and hands back with (true, false), unlike
                // the (true, true) of the shutdown path.
                CallAfterFinishedFunction?.Invoke(true, false);
            }
        }

        /// <summary>
        /// Sets both tabs' buttons at once, so callers need not know which view is active.
        /// </summary>
        public void EnableCancelButton(bool enable) {
            Backup_CancelButton.IsEnabled = enable;
            Restore_CancelButton.IsEnabled = enable;
        }

        public void HideCancelButton() {
            Backup_CancelButton.Visibility = Visibility.Hidden;
            Restore_CancelButton.Visibility = Visibility.Hidden;
        }

        public void ShowCancelButton() {
            Backup_CancelButton.Visibility = Visibility.Visible;
            Restore_CancelButton.Visibility = Visibility.Visible;
        }

        public void UpdateStatus(ProgressStatus progressStatus) {
            // Null snapshots are ignored and the previous one is kept.
            if (progressStatus == null) {
                return;
            }
            LastProgressStatus = progressStatus;
            // A fresh view model per snapshot becomes the DataContext, so the bindings refresh by
            // replacement.
            ProgressStatusVM pStatus = new ProgressStatusVM(progressStatus);
            DataContext = pStatus;
            // Percentage is successes over total files. For example, 30 of 120 gives 25.0, and
            // multiplying by 100.0 first keeps 1 of 3 at 33.3 instead of 0. The Length > 0 guard
            // avoids dividing by zero before any file is known.
            if (View == ViewType.Backup && progressStatus.TotalFiles.Length > 0) {
                Backup_ProgressBar.Value = progressStatus.Files[FileObject.CopyResult.Success].Length * 100.0 / progressStatus.TotalFiles.Length;
            } else if (View == ViewType.Restore && progressStatus.TotalFiles.Length > 0) {
                Restore_ProgressBar.Value = progressStatus.Files[FileObject.CopyResult.Success].Length * 100.0 / progressStatus.TotalFiles.Length;
            }
        }

        /// <summary>
        /// Relies on Init having set View and on UpdateStatus having stored a snapshot.
        /// </summary>
        public void FinishRun(bool cancelled) {
            Finish(cancelled);
        }

        private void Restore_OpenTargetFolderButton_Click(object sender, RoutedEventArgs e) {
            // Passes the last snapshot's TargetPath to Process.Start; the button is only visible
            // after an uncancelled restore.
            System.Diagnostics.Process.Start(LastProgressStatus.TargetPath);
        }

        private void Backup_ShowLogButton_Click(object sender, RoutedEventArgs e) {
            ShowLog?.Invoke(LastProgressStatus.LogFilename);
            // Re-checks the log afterwards, so the button and hint follow whether the file still
            // exists.
            UpdateHintAndButtonForLog();
        }

        private void Restore_ShowLogButton_Click(object sender, RoutedEventArgs e) {
            ShowLog?.Invoke(LastProgressStatus.LogFilename);
            UpdateHintAndButtonForLog();
        }

        /// <summary>
        /// Both log buttons appear only if the snapshot names a file that FileOperations.Exists
        /// reports; the hints also need errors. Hidden keeps a hint's space in the layout, while
        /// Collapsed removes a button's.
        /// </summary>
        private void UpdateHintAndButtonForLog() {
            bool hasErrors = LastProgressStatus.Files[FileObject.CopyResult.Error].Count > 0;
            bool logFileIsReadable = LastProgressStatus.LogFilename != null && FileOperations.Exists(LastProgressStatus.LogFilename);
            Restore_ShowLogButton.Visibility =  logFileIsReadable? Visibility.Visible : Visibility.Collapsed;
            Backup_ShowLogButton.Visibility =  logFileIsReadable ? Visibility.Visible : Visibility.Collapsed;
            ProgressDialog_Backup_HintForLog.Visibility = hasErrors && logFileIsReadable ? Visibility.Visible : Visibility.Hidden;
            ProgressDialog_Restore_HintForLog.Visibility = hasErrors && logFileIsReadable ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
