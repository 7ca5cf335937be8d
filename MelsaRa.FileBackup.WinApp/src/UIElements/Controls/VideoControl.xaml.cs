using System.Windows;
using System.Windows.Controls;

namespace MelsaRa.FileBackup.WinApp.UIElements.Controls
{
    /// <summary>
    /// Shows that a run is going on; the art is a blank placeholder.
    /// </summary>
    public partial class VideoControl : UserControl
    {
        public VideoControl()
        {
            InitializeComponent();
        }

        public void Start()
        {
            Animation.Visibility = Visibility.Visible;
            Animation.IsIndeterminate = true;
        }

        public void Stop()
        {
            Animation.IsIndeterminate = false;
            Animation.Visibility = Visibility.Hidden;
        }
    }
}
