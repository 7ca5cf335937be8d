using MelsaRa.License.CommonLib;
using System;
using System.Windows.Media;

namespace MelsaRa.License.RegWizardLib.Logic
{
    /// <summary>
    /// What the host program gives the wizard: its licence calls and how it names itself.
    /// </summary>
    public class RegWizardInfo
    {
        public Func<TorsaVexResult> GetLicenseCallback { get; set; }
        public Func<string, TorsaVexResult> CheckLicenseCallback { get; set; }
        public Action<string, string> RegisterLicenseCallback { get; set; }
        public Action BuyNowCallback { get; set; }
        public ImageSource ProductImage { get; set; }
        public string ProductName { get; set; }
    }
}
