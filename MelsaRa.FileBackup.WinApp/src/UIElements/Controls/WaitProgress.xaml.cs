/*
 * Code-behind for the WaitProgress control; it only loads its XAML.
 */
namespace MelsaRa.FileBackup.WinApp.UIElements.Controls
{
    public partial class WaitProgress
    {
        public WaitProgress()
        {
            InitializeComponent();
        }
    }
}
