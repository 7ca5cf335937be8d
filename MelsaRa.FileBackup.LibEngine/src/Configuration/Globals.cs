using MelsaRa.FileBackup.LibEngine.Messaging;

namespace MelsaRa.FileBackup.LibEngine.Configuration
{
    public static class Globals
    {
        /// <summary>
        /// The app log; AppConfig.Init creates it.
        /// </summary>
        public static Logger Log { get; set; }
    }
}
