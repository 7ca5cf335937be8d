/*
 * Shows the end-user license text, loaded from an embedded resource, in a dialog. In accept mode
 * the Accept and Deny buttons set DialogResult to true or false, so the caller of ShowDialog gets
 * the user's choice, and Accept is enabled only while the agreement checkbox is ticked. In
 * view-only mode the accept controls are collapsed, and the single OK button closes the dialog
 * without setting DialogResult.
 */
using MelsaRa.FileBackup.LibUI.Windows;
using System.Windows;

namespace MelsaRa.FileBackup.WinApp.Dialogs
{
    public partial class EULADialog
    {
        private bool ShowEULAOnly;
        public EULADialog(bool showEULAOnly = false)
        {
            // The flag is only stored here and is read on Loaded, after the XAML controls exist.
            ShowEULAOnly = showEULAOnly;
            InitializeComponent();
            CenteredWindow.Set(this);
        }

        private void Deny_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Accept_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitWindow();
        }

        private void InitWindow()
        {
            // The resource name comes from Properties.Resources.EULA_File, and the text goes
            // through TextBlockHelper so that its formatting is applied to the TextBlock.
            string eula = LoadTextFileFromResources(Properties.Resources.EULA_File);
            LibUI.Support.TextBlockHelper.SetFormattedText(EULA_TextBlock, eula);

            if (ShowEULAOnly)
            {
                AcceptEULACheckbox.Visibility = Visibility.Collapsed;
                Accept.Visibility = Visibility.Collapsed;
                Deny.Visibility = Visibility.Collapsed;
                EULA_Info.Visibility = Visibility.Collapsed;
                OK.Visibility = Visibility.Visible;
            }
            else
            {
                OK.Visibility = Visibility.Collapsed;
            }
        }

        private string LoadTextFileFromResources(string filename)
        {
            // The name is resolved under the "MelsaRa.FileBackup.WinApp.Resources.eula." prefix. A
            // missing resource gives a null stream, and the StreamReader constructor then throws.
            using (var stream = GetType().Assembly.GetManifestResourceStream($"MelsaRa.FileBackup.WinApp.Resources.eula.{filename}"))
            using (var sr = new System.IO.StreamReader(stream))
                return sr.ReadToEnd();
        }

        private void AcceptEULA_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a bool?, so comparing it to true treats an indeterminate (null) state
            // as unchecked.
            Accept.IsEnabled = AcceptEULACheckbox.IsChecked == true;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // No DialogResult is set here, so ShowDialog returns false in this view-only mode.
            Close();
        }
    }
}
