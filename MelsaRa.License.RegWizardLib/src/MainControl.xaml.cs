using MelsaRa.License.CommonLib;
using MelsaRa.License.RegWizardLib.Logic;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MelsaRa.License.RegWizardLib
{
    /// <summary>
    /// The wizard: shows the licence state, checks an entered key, registers it with an e-mail,
    /// and shows the answer or the error.
    /// </summary>
    public partial class MainControl : UserControl
    {
        private readonly RegWizardInfo Info;
        private readonly Action CloseCallback;

        public MainControl(RegWizardInfo info, Action closeCallback)
        {
            Info = info;
            CloseCallback = closeCallback;
            InitializeComponent();
            ProductName.Text = info.ProductName;
            ProductImage.Source = info.ProductImage;
            // A missing GetLicenseCallback gives null, shown as not registered; a throwing one
            // also shows its message.
            ShowLicenseState(Call(() => info.GetLicenseCallback?.Invoke()));
            UpdateButtons();
        }

        private void ShowLicenseState(TorsaVexResult license)
        {
            LicenseState.Text = license != null && license.IsLicenseValid
                ? "This copy is registered."
                : "This copy is not registered. Enter your licence key to check it, then your e-mail to register it.";
        }

        /// <summary>
        /// Runs a licence call; an error is shown in the message line and gives default.
        /// </summary>
        private T Call<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message, true);
                // For bool this is false, which RegisterButton_Click reads as not registered.
                return default(T);
            }
        }

        private void ShowMessage(string text, bool isError)
        {
            Message.Text = text;
            Message.Foreground = isError ? Brushes.Red : Brushes.Green;
        }

        private void UpdateButtons()
        {
            CheckButton.IsEnabled = LicenseKey.Text.Trim().Length > 0 && Info.CheckLicenseCallback != null;
            // Register is enabled only when Check is too, but Check need not have been clicked
            // first.
            RegisterButton.IsEnabled = CheckButton.IsEnabled && Email.Text.Trim().Length > 0 && Info.RegisterLicenseCallback != null;
            BuyNowButton.IsEnabled = Info.BuyNowCallback != null;
        }

        private void Input_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateButtons();
        }

        private void CheckButton_Click(object sender, RoutedEventArgs e)
        {
            // Cleared first so that an empty message below means Call showed no error; only then
            // is the general rejection shown.
            ShowMessage("", false);
            var license = Call(() => Info.CheckLicenseCallback(LicenseKey.Text.Trim()));
            if (license != null && license.IsLicenseValid)
            {
                ShowMessage("The licence key is valid.", false);
            }
            else if (Message.Text.Length == 0)
            {
                ShowMessage("The licence key was not accepted.", true);
            }
            // If reading the state fails or gives null, the state from the check is shown.
            ShowLicenseState(Call(() => Info.GetLicenseCallback?.Invoke()) ?? license);
        }

        private void RegisterButton_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", false);
            bool registered = Call(() =>
            {
                Info.RegisterLicenseCallback(LicenseKey.Text.Trim(), Email.Text.Trim());
                return true;
            });
            if (registered)
            {
                ShowMessage("The licence is registered.", false);
            }
            // Refreshed even after a failure; an error here replaces the registration error in the
            // message line.
            ShowLicenseState(Call(() => Info.GetLicenseCallback?.Invoke()));
        }

        private void BuyNowButton_Click(object sender, RoutedEventArgs e)
        {
            Info.BuyNowCallback?.Invoke();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            CloseCallback?.Invoke();
        }
    }
}
