/*
 * Wraps a ClientLicense for one product ID, seeded with the encrypted license stored in the app
 * configuration. Whenever the client library hands back a new encrypted license, it is written to
 * the configuration and saved. The local check reads the cached result and rejects it when its
 * MachineID is not this machine's fingerprint. The remote check first asks the library to check,
 * then re-reads the local result. ValidateLicense uses the local result and goes remote only when
 * there is none or its next check time has passed.
 */
using MelsaRa.License.ClientLib;
using MelsaRa.License.CommonLib;
using System;

namespace MelsaRa.FileBackup.WinApp.Licensing
{
    public class LicenseWrapper
    {
        private static Guid VALROZO_ProductID = new Guid("00000000-0000-0000-0000-000000000000");

        private ClientLicense VALROZO_ClientLicense;

        public LicenseWrapper()
        {
            VALROZO_ClientLicense = new ClientLicense(VALROZO_ProductID)
            {
                SaveEncryptedLicenseCallback = SaveEncryptedLicense,
                EncryptedLicense = LibEngine.Configuration.AppConfig.Settings.License
            };
        }

        /// <summary>
        /// Called by ClientLicense with the new encrypted license; the configuration is saved at
        /// once so that it matches the client object.
        /// </summary>
        private void SaveEncryptedLicense(string license)
        {
            LibEngine.Configuration.AppConfig.Settings.License = license;
            LibEngine.Configuration.AppConfig.Save(true);
        }

        /// <summary>
        /// check license of user
        /// </summary>
        /// <returns>the license result, or null if there is no license for this machine</returns>
        public TorsaVexResult CheckLicenseLocal()
        {
            var l = VALROZO_ClientLicense.GetLicenseResult();

            if (l == null)
                return null;

            // A result for another machine counts the same as no license, so ValidateLicense then
            // goes on to a remote check.
            if (FingerPrint.MachineID != l.MachineID)
                return null;

            // The update flag from the license result goes to the configuration before the result
            // is returned.
            LibEngine.Configuration.AppConfig.DoCheckUpdate(l.UpdateAvailable);
            return l;
        }

        public TorsaVexResult CheckLicenseRemote()
        {
            VALROZO_ClientLicense.CheckLicense();

            return CheckLicenseLocal();
        }

        public TorsaVexResult ValidateLicense()
        {
            TorsaVexResult l = CheckLicenseLocal();
            if (l == null)
            {
                l = CheckLicenseRemote();
            }
            else if (l.NextCheckTimeLocal < DateTime.Now)
            {
                l = CheckLicenseRemote();
            }

            return l;
        }

        public void RevokeLicense()
        {
            VALROZO_ClientLicense.RevokeLicense();
        }

        public TorsaVexResult CheckLicenseEntered(string license)
        {
            // The current license is kept so that a key which the remote check returns as null or
            // invalid does not replace it on the client object.
            var backup = VALROZO_ClientLicense.EncryptedLicense;
            VALROZO_ClientLicense.SetLicenseEntered(license);
            var result = CheckLicenseRemote();

            if (result == null || !result.IsLicenseValid)
                VALROZO_ClientLicense.EncryptedLicense = backup;

            return result;
        }

        /// <summary>
        /// The key and the email are both set before RegisterLicense; no check result is returned
        /// here.
        /// </summary>
        public void RegisterLicenseEntered(string license, string email)
        {
            VALROZO_ClientLicense.SetLicenseEntered(license);
            VALROZO_ClientLicense.SetEmailEntered(email);
            VALROZO_ClientLicense.RegisterLicense();
        }
    }
}
