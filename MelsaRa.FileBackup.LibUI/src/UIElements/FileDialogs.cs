/*
 * Shows the standard open-file and browse-folder dialogs. Each returns whether the user confirmed,
 * and passes back the chosen path, or an empty string, through the out parameter.
 */
namespace MelsaRa.FileBackup.LibUI.UIElements
{
    public static class FileDialogs
    {
        public static bool BrowseForFile(out string selectedPath)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { CheckFileExists = true, Multiselect = false };
            // ShowDialog returns a nullable bool, and only an explicit true counts as confirmed,
            // so cancelling or closing the dialog gives false.
            bool result = dialog.ShowDialog() == true;
            selectedPath = result ? dialog.FileName : "";
            return result;
        }

        public static bool BrowseForFolder(out string selectedPath)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { ShowNewFolderButton = true })
            {
                bool result = dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK;
                selectedPath = result ? dialog.SelectedPath : "";
                return result;
            }
        }
    }
}
