using MelsaRa.FileBackup.LibEngine.DataStructures;
using MelsaRa.FileBackup.LibUI.Logic;
using System.IO;
using System.Windows.Controls;

namespace MelsaRa.FileBackup.WinApp.UIElements.Controls
{
    /// <summary>
    /// A button for one drive, with its name, kind and free space.
    /// </summary>
    public partial class DriveDeviceControl : UserControl
    {
        private DiskDrive _DiskDrive;

        public DriveDeviceControl()
        {
            InitializeComponent();
        }

        public DiskDrive DiskDrive
        {
            get
            {
                return _DiskDrive;
            }
            set
            {
                // A null drive clears the name and free space and shows the Unknown kind.
                _DiskDrive = value;
                DriveName.Text = value?.Name;
                DriveType.Text = GetTypeText(value?.DriveType);
                // Free space is read only from a ready drive; a drive that is not ready shows
                // blank.
                FreeSpace.Text = value != null && value.IsReady ? Converter.ConvertBytes(value.AvailableFreeSpace) : "";
            }
        }

        /// <summary>
        /// Any other kind, such as CDRom, Ram or NoRootDirectory, and null all give the Unknown
        /// text.
        /// </summary>
        private static string GetTypeText(System.IO.DriveType? driveType)
        {
            switch (driveType)
            {
                case System.IO.DriveType.Fixed:
                    return Properties.Resources.DriveDeviceControl_Fixed;
                case System.IO.DriveType.Network:
                    return Properties.Resources.DriveDeviceControl_Network;
                case System.IO.DriveType.Removable:
                    return Properties.Resources.DriveDeviceControl_Removable;
                default:
                    return Properties.Resources.DriveDeviceControl_Unknown;
            }
        }
    }
}
