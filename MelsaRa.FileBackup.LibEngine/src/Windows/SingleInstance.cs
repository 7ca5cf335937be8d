using System.Threading;

namespace MelsaRa.FileBackup.LibEngine.Windows
{
    /// <summary>
    /// One running instance per user session, held through a named mutex.
    /// </summary>
    public static class SingleInstance
    {
        /// <summary>
        /// The "Local\" prefix scopes the mutex to the session, so each user session can run its
        /// own instance.
        /// </summary>
        private const string MutexName = "Local\\MelsaRa.FileBackup.WinApp.SingleInstance";
        private static Mutex InstanceMutex;

        public static bool IsFirstInstanceOfApplication()
        {
            // The instance that already holds the mutex gets true again.
            if (InstanceMutex != null)
            {
                return true;
            }
            bool createdNew;
            var mutex = new Mutex(true, MutexName, out createdNew);
            if (!createdNew)
            {
                // Another instance owns it; this handle is only closed, never released.
                mutex.Dispose();
                return false;
            }
            InstanceMutex = mutex;
            return true;
        }

        public static void DeInitialize()
        {
            if (InstanceMutex != null)
            {
                try
                {
                    // ReleaseMutex throws on a thread that does not own the mutex. The error is
                    // ignored so that Dispose and the reset still happen.
                    InstanceMutex.ReleaseMutex();
                }
                catch
                {
                }
                InstanceMutex.Dispose();
                InstanceMutex = null;
            }
        }
    }
}
