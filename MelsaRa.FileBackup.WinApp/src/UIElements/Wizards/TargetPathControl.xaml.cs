/*
 * Lets the user choose the backup target folder by typing it, browsing for a folder or picking a
 * drive in the embedded drive selector, then saves it to the app settings on OK. On load the box
 * is filled from the saved target and the selector callbacks are wired. Each text change, browse
 * or drive-list update reruns UpdateStatsAndButtons, which refreshes the drive and free-space
 * label, the "folder will be created" note and the OK button. The host learns the outcome through
 * CallAfterFinishedFunction.
 */
using MelsaRa.FileBackup.LibEngine;
using MelsaRa.FileBackup.LibEngine.Configuration;
using MelsaRa.FileBackup.LibEngine.DataStructures;
using MelsaRa.FileBackup.LibUI.Logic;
using MelsaRa.FileBackup.LibUI.UIElements;
using MelsaRa.FileBackup.WinApp.Properties;
using MelsaRa.FileBackup.WinApp.UIElements.Controls;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MelsaRa.FileBackup.WinApp.UIElements.Wizards
{
    /// <summary>
    /// Interaction logic for TargetPathControl.xaml
    /// </summary>
    public partial class TargetPathControl : UserControl
    {
        /// <summary>
        /// Set by the host. It receives true after OK has saved the path and false on Cancel. If it
        /// is null, the buttons still work but nothing is notified.
        /// </summary>
        public Action<bool> CallAfterFinishedFunction { get; set; }

        public TargetPathControl()
        {
            Init();
        }

        private void Init()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetTargetPath(AppConfig.Settings.Target.Path);
            // Only the drive-selected and drives-updated callbacks are used here. The free-space
            // and backup-drive-list callbacks are set to null.
            SelectDriveDeviceControl.DriveSelectedCallback = SetTargetDrive;
            SelectDriveDeviceControl.DrivesUpdatedCallback = DrivesUpdated;
            SelectDriveDeviceControl.GetRequiredFreeDiskSpaceCallback = null;
            SelectDriveDeviceControl.GetListOfBackupDrivesCallback = null;
            UpdateStatsAndButtons();
        }

        private void SetTargetPath(string path)
        {
            TargetPath.Text = path;
            // Putting the caret at the end and giving the box focus lets the user keep typing
            // after the inserted path.
            TargetPath.CaretIndex = path.Length;
            FocusManager.SetFocusedElement(this, TargetPath);
            Keyboard.Focus(TargetPath);
        }


        private void DrivesUpdated()
        {
            UpdateStatsAndButtons();
        }

        private void SetTargetDrive(DiskDrive diskDrive)
        {
            string newTargetPath = diskDrive.Name;
            // When the setting is on, the resource subfolder name is joined to the drive name with
            // Path.Combine. When it is off, the drive itself becomes the target.
            if (AppConfig.Settings.AddPathToTargetDevice)
            {
                newTargetPath = Path.Combine(diskDrive.Name, Properties.Resources.SelectDrive_PathToAddToDevice_Backup);
            }
            SetTargetPath(newTargetPath);
        }

        private void Target_BrowseForFolderButton_Click(object sender, RoutedEventArgs e)
        {
            if (Browse(out string selectedPath))
            {
                SetTargetPath(selectedPath);
            }

            // Runs even when the browse dialog returns false, so the labels are refreshed either
            // way.
            UpdateStatsAndButtons();
        }

        private void TargetPath_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateStatsAndButtons();
        }

        private bool Browse(out string selectedPath)
        {
            return FileDialogs.BrowseForFolder(out selectedPath);
        }

        private bool DoesTargetPathExist => FileOperations.DirectoryExists(TargetPath.Text);
        private bool IsTargetPathValid => FileOperations.IsPathValid(TargetPath.Text);

        public long AvailableFreeSpaceOnTarget
        {
            get
            {
                if (IsTargetPathValid)
                {
                    var driveInfo = FileOperations.GetDriveInfo(TargetPath.Text);
                    if (driveInfo != null)
                    {
                        return driveInfo.AvailableFreeSpace;
                    }
                }
                // An invalid path, or a path whose drive info comes back null, reports 0 bytes
                // free.
                return 0;
            }
        }

        private void UpdateStatsAndButtons()
        {
            if (IsTargetPathValid)
            {
                // The label shows the drive root without its trailing separator, plus the free
                // space in readable units. It is rewritten only while the path is valid; otherwise
                // it is just hidden below.
                string targetDeviceName = FileOperations.RemoveLastDirectorySeperator(FileOperations.GetDriveInfo(TargetPath.Text).RootDirectory.ToString());
                Backup_Target_DriveInfo.Content = string.Format(Properties.Resources.Backup_Target_DriveInfo_Template, targetDeviceName, Converter.ConvertBytes(AvailableFreeSpaceOnTarget));
            }

            // The note appears only for a valid path whose directory does not exist yet.
            Backup_Target_FolderWillBeCreated.Visibility = IsTargetPathValid && !DoesTargetPathExist ? Visibility.Visible : Visibility.Collapsed;
            Backup_Target_DriveInfo.Visibility = IsTargetPathValid ? Visibility.Visible : Visibility.Collapsed;

            UpdateButtons();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Saves the text as typed. UpdateButtons enables OK only while IsTargetPathValid
            // holds.
            AppConfig.UpdateTargetPath(TargetPath.Text);
            CallAfterFinishedFunction?.Invoke(true);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            CallAfterFinishedFunction?.Invoke(false);
        }

        private void UpdateButtons()
        {
            // Any exception raised while setting the button states is ignored.
            try
            {
                OK.IsEnabled = IsTargetPathValid;
                Cancel.IsEnabled = true;
            }
            catch
            { }
        }
    }
}
