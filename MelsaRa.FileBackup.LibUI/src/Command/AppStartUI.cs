using System;

namespace MelsaRa.FileBackup.LibUI.Command
{
    /// <summary>
    /// The command line: "/lang=&lt;code&gt;" sets the UI language, "/background" starts in the
    /// tray only.
    /// </summary>
    public class AppStartUI
    {
        public class Parameters
        {
            public string LangCode { get; set; } = "";
            public bool StartInBackground { get; set; }
        }

        public Parameters Param { get; } = new Parameters();

        /// <summary>
        /// False when an argument is unknown; the known ones are taken all the same.
        /// </summary>
        public bool ParseParameters(string[] args)
        {
            bool result = true;
            foreach (string arg in args ?? new string[0])
            {
                if (arg.StartsWith("/lang=", StringComparison.OrdinalIgnoreCase) && arg.Length > "/lang=".Length)
                {
                    Param.LangCode = arg.Substring("/lang=".Length);
                }
                else if (string.Equals(arg, "/background", StringComparison.OrdinalIgnoreCase))
                {
                    Param.StartInBackground = true;
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }
    }
}
