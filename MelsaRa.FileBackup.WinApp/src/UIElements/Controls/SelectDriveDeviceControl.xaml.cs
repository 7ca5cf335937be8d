/*
 * Lists ready disk drives as DriveDeviceControl buttons and reports the one picked through
 * DriveSelectedCallback. After loading, a DispatcherTimer rescans every second on the UI thread.
 * The button panel is rebuilt only when the set of valid drives changed, followed by
 * DrivesUpdatedCallback; unloading stops the polling. When the checkbox is visible and checked,
 * drives short of the space from GetRequiredFreeDiskSpaceCallback, or named in
 * GetListOfBackupDrivesCallback's list, are left out. Title, CheckboxText, CheckboxVisibility and
 * TargetType are dependency properties, bindable because the control is its own DataContext.
 */
using MelsaRa.FileBackup.WinApp.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MelsaRa.FileBackup.LibEngine.DataStructures;
using DiskDrive = MelsaRa.FileBackup.LibEngine.DataStructures.DiskDrive;

namespace MelsaRa.FileBackup.WinApp.UIElements.Controls {
    /// <summary>
    /// Interaction-Logik für SelectDriveDeviceControl.xaml
    /// </summary>
    public partial class SelectDriveDeviceControl : UserControl {

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(SelectDriveDeviceControl));

        public static readonly DependencyProperty CheckboxTextProperty =
            DependencyProperty.Register(nameof(CheckboxText), typeof(string), typeof(SelectDriveDeviceControl));

        public static readonly DependencyProperty CheckboxVisibilityProperty =
            DependencyProperty.Register(nameof(CheckboxVisibility), typeof(Visibility), typeof(SelectDriveDeviceControl));

        public static readonly DependencyProperty TargetTypeProperty =
            DependencyProperty.Register(nameof(TargetType), typeof(TargetEnum), typeof(SelectDriveDeviceControl));

        public enum TargetEnum {
            BackupTarget,
            RestoreTarget
        }

        public string Title {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string CheckboxText {
            get => (string)GetValue(CheckboxTextProperty);
            set => SetValue(CheckboxTextProperty, value);
        }

        public Visibility CheckboxVisibility {
            get => (Visibility)GetValue(CheckboxVisibilityProperty);
            set => SetValue(CheckboxVisibilityProperty, value);
        }

        public TargetEnum TargetType {
            get => (TargetEnum)GetValue(TargetTypeProperty);
            set => SetValue(TargetTypeProperty, value);
        }

        public Action<DiskDrive> DriveSelectedCallback { get; set; }
        public Action DrivesUpdatedCallback { get; set; }
        public Func<long> GetRequiredFreeDiskSpaceCallback { get; set; }
        public Func<List<string>> GetListOfBackupDrivesCallback { get; set; }

        /// <summary>
        /// Drives from the last rebuild, compared on each scan; it starts empty, so the first scan
        /// that finds any valid drive builds the panel.
        /// </summary>
        List<DiskDrive> LastValidDrives = new List<DiskDrive>();
        DispatcherTimer DispatcherTimer = new DispatcherTimer();

        public SelectDriveDeviceControl() {
            InitializeComponent();
            DataContext = this;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            InitTimer();
        }

        private void InitDriveDevices() {
            List<DiskDrive> validDrives = GetListOfValidDrives();
            // Except uses DiskDrive's own equality and removes duplicates, so what counts as a
            // change depends on how DiskDrive compares instances.
            List<DiskDrive> added = validDrives.Except(LastValidDrives).ToList();
            List<DiskDrive> removed = LastValidDrives.Except(validDrives).ToList();
            // With nothing added or removed, the existing buttons and their state are left
            // untouched.
            if (!added.Any() && !removed.Any()) {
                return;
            }
            // The panel is rebuilt from scratch in validDrives order rather than patched, so it
            // always matches the current list.
            DriveControls.Children.Clear();
            foreach (var driveInfo in validDrives) {
                DriveDeviceControl control = new DriveDeviceControl {
                        DiskDrive = driveInfo,
                        Margin = new Thickness(6)
                    };
                control.SelectDeviceButton.Click += OnSelectDeviceButtonClick;
                // The control is stored in the button's Tag, so the single shared click handler
                // can tell which drive was picked.
                control.SelectDeviceButton.Tag = control;
                DriveControls.Children.Add(control);
            }
            LastValidDrives = validDrives;
            DrivesUpdatedCallback?.Invoke();
        }

        private void OnSelectDeviceButtonClick(object sender, RoutedEventArgs e) {
            // Recovers the drive from the Tag set when the panel was built; a Tag that is not a
            // DriveDeviceControl is ignored.
            DriveDeviceControl control = (sender as Button).Tag as DriveDeviceControl;
            if (control != null) {
                DriveSelectedCallback?.Invoke(control.DiskDrive);
            }
        }

        private void ShowFittingDrives_Checked(object sender, RoutedEventArgs e) {
            // Toggling the filter rescans immediately instead of waiting for the next tick; a
            // rebuild still happens only if the filtered set differs.
            InitDriveDevices();
        }

        private List<DiskDrive> GetListOfValidDrives() {
            // Get the already used drives (e.g. from Backup) which shall be ignored
            List<string> listOfBackupDrives = GetListOfBackupDrivesCallback?.Invoke();
            List<DiskDrive> validDrives = new List<DiskDrive>();
            List<DiskDrive> logicalDrives = DiskDrive.GetAllDiskDrives();
            foreach (DiskDrive ldrive in logicalDrives) {
                // Drives that are not ready are skipped whether or not the filter is on.
                if (!ldrive.IsReady) {
                    continue;
                }
                // The filter applies only when the checkbox is both visible and checked. A drive
                // is then dropped if its free space is below the required amount, such as 5 GB
                // free against 8 GB required, or if its name is in the backup-drive list. The
                // space callback is called once per ready drive.
                if (CheckboxVisibility == Visibility.Visible && ShowFittingDrives.IsChecked == true
                    && ((GetRequiredFreeDiskSpaceCallback != null && ldrive.AvailableFreeSpace < GetRequiredFreeDiskSpaceCallback())
                    || (listOfBackupDrives != null && listOfBackupDrives.Contains(ldrive.Name)))) {
                    continue;
                }
                validDrives.Add(ldrive);
            }
            return validDrives;
        }

        /// <summary>
        /// The first scan happens on the first tick, one second after loading. The handler added
        /// here is removed on Unloaded, so a repeated Loaded does not attach it twice.
        /// </summary>
        private void InitTimer() {
            DispatcherTimer.Tick += DispatcherTimer_Tick;
            DispatcherTimer.Interval = new TimeSpan(0, 0, 1); // 1 sec
            DispatcherTimer.Start();
        }

        private void DispatcherTimer_Tick(object sender, EventArgs e) {
            InitDriveDevices(); // See whether network drives are available or not (cause these disconnect after some time of non-usage)
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e) {
            // Stops polling while the control is unloaded; the same timer is restarted if the
            // control is loaded again.
            DispatcherTimer.Stop();
            DispatcherTimer.Tick -= DispatcherTimer_Tick;
        }
    }
}
