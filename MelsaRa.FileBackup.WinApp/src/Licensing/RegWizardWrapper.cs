/*
 * Hosts the registration wizard inside the main window's MainWindow_RegWizard panel and hides the
 * dock panel while it is shown. The wizard's callbacks forward to the given LicenseWrapper, and
 * Buy Now opens the purchase address in a browser. Closing hides and empties the panel, shows the
 * dock panel again, and calls LicenseUpdate(false) on the main window. The License and MainWindow
 * fields are set by LaunchRegWizard, and CloseControl depends on them.
 */
using MelsaRa.FileBackup.LibUI.Helper;
using MelsaRa.License.CommonLib;
using MelsaRa.License.RegWizardLib;
using MelsaRa.License.RegWizardLib.Logic;
using System;
using System.Windows;

namespace MelsaRa.FileBackup.WinApp.Licensing
{
  internal class RegWizardWrapper
    {
        LicenseWrapper License;
        MainWindow MainWindow;

        public void LaunchRegWizard(MainWindow mainWindow, LicenseWrapper license)
        {
            License = license;

            MainControl rwiz = new RegWizard()
            {
                RegWizardInfo = new RegWizardInfo()
                {
                    GetLicenseCallback = GetLicense,
                    CheckLicenseCallback = CheckLicenseEntered,
                    RegisterLicenseCallback = RegisterLicenseEntered,
                    BuyNowCallback = BuyNow,
                    ProductImage = null,
                    ProductName = "Northwind FileBackup",
                },
                CloseCallback = CloseControl
            }.GetRWizAsControl();

            MainWindow = mainWindow ?? throw new ArgumentNullException(nameof(mainWindow));

            // The panel is cleared before the new control is added, so only one wizard is hosted
            // even if the wizard is launched again.
            mainWindow.MainWindow_RegWizard.Children.Clear();
            mainWindow.MainWindow_RegWizard.Children.Add(rwiz);
            mainWindow.MainWindow_RegWizard.Visibility = Visibility.Visible;
            mainWindow.MainWindow_DockPanel.Visibility = Visibility.Hidden;
        }

        private void CloseControl()
        {
            MainWindow.MainWindow_RegWizard.Visibility = Visibility.Hidden;
            MainWindow.MainWindow_DockPanel.Visibility = Visibility.Visible;
            // The wizard control is removed only after the panel is hidden, and the main window is
            // told to update its license state last.
            MainWindow.MainWindow_RegWizard.Children.Clear();
            MainWindow.LicenseUpdate(false);
        }

        /// <summary>
        /// The wizard's current-license query uses only the cached local check and never the remote
        /// one.
        /// </summary>
        private TorsaVexResult GetLicense()
        {
            return License.CheckLicenseLocal();
        }

        private TorsaVexResult CheckLicenseEntered(string license)
        {
            return License.CheckLicenseEntered(license);
        }

        private void RegisterLicenseEntered(string license, string email)
        {
            License.RegisterLicenseEntered(license, email);
        }

        private void BuyNow()
        {
            Browser.OpenBrowser(ProductVersion.BuyNowURI);
        }
    }
}
