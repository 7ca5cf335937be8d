using System;

namespace MelsaRa.License.CommonLib
{
    /// <summary>
    /// The licence state that the licence server answered for one machine.
    /// </summary>
    [Serializable]
    public class TorsaVexResult
    {
        public string MachineID { get; set; }
        public bool IsLicenseValid { get; set; }
        public bool UpdateAvailable { get; set; }
        /// <summary>
        /// When the licence must next be checked with the server, in local time.
        /// </summary>
        public DateTime NextCheckTimeLocal { get; set; }
    }
}
