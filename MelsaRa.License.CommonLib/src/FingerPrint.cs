using System;
using System.Security.Cryptography;
using System.Text;

namespace MelsaRa.License.CommonLib
{
    /// <summary>
    /// Identifies this machine to the licence server, without sending its names in plain text.
    /// </summary>
    public static class FingerPrint
    {
        private static string _MachineID;

        public static string MachineID
        {
            get
            {
                // Worked out once and cached; it changes when the machine name, processor count or
                // OS changes.
                if (_MachineID == null)
                {
                    string identity = string.Join("|", Environment.MachineName, Environment.ProcessorCount, Environment.Is64BitOperatingSystem, Environment.OSVersion.Platform);
                    using (var sha = SHA256.Create())
                    {
                        byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(identity));
                        // Keeps 16 of the 32 hash bytes: 32 hex digits, dashes removed.
                        _MachineID = BitConverter.ToString(hash, 0, 16).Replace("-", "");
                    }
                }
                return _MachineID;
            }
        }
    }
}
