/*
 * Holds one excluded folder string for a grid row; Path exposes the same value read-only.
 */
using MelsaRa.Shared.LibUI.MicroMVVM;

namespace MelsaRa.FileBackup.WinApp.ViewModels
{
    public class ExcludedFolderViewModel : ObservableObject
    {
        public string ExcludedFolder { get; set; }

        public string Path
        {
            get
            {
                return ExcludedFolder;
            }
        }
    }
}
