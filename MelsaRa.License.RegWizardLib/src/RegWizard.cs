using MelsaRa.License.RegWizardLib.Logic;
using System;

namespace MelsaRa.License.RegWizardLib
{
    /// <summary>
    /// Builds the registration wizard for a host window.
    /// </summary>
    public class RegWizard
    {
        public RegWizardInfo RegWizardInfo { get; set; }
        public Action CloseCallback { get; set; }

        public MainControl GetRWizAsControl()
        {
            return new MainControl(RegWizardInfo ?? new RegWizardInfo(), CloseCallback);
        }
    }
}
