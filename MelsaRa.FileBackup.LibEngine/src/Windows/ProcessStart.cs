using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace MelsaRa.FileBackup.LibEngine.Windows
{
    public static class ProcessStart
    {
        /// <summary>
        /// Starts this program again with the given arguments, elevated when runAsAdministrator.
        /// </summary>
        public static Process StartApp(bool runAsAdministrator, string[] args)
        {
            // The entry assembly is the program that was started. The executing assembly is used
            // only when there is none.
            var startInfo = new ProcessStartInfo((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location)
            {
                // An argument with a space is quoted: {"/x", "a b"} gives /x "a b". Null args give
                // no arguments.
                Arguments = string.Join(" ", (args ?? new string[0]).Select(a => a.Contains(" ") ? "\"" + a + "\"" : a)),
                UseShellExecute = true
            };
            if (runAsAdministrator)
            {
                // The "runas" verb asks for elevation and works only with UseShellExecute.
                startInfo.Verb = "runas";
            }
            return Process.Start(startInfo);
        }
    }
}
