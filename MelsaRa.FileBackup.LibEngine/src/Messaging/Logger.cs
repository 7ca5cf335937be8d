using System;
using System.Globalization;
using System.IO;

namespace MelsaRa.FileBackup.LibEngine.Messaging
{
    /// <summary>
    /// Writes one line per entry: time, category and text, separated by tabs. LogReader reads the
    /// same format back.
    /// </summary>
    public class Logger
    {
        public const string TimeFormat = "yyyy-MM-dd HH:mm:ss.fff";
        public const char Separator = '\t';

        private readonly object Lock = new object();
        private readonly Func<bool> IsEnabled;
        private StreamWriter Writer;

        public string Filename { get; private set; }

        /// <summary>
        /// Entries are written only while isEnabled returns true; null means always.
        /// </summary>
        public Logger(string filename, Func<bool> isEnabled = null)
        {
            Filename = filename;
            IsEnabled = isEnabled ?? (() => true);
        }

        public void Info(string format, params object[] args)
        {
            Write("Info", args == null || args.Length == 0 ? format : string.Format(format, args));
        }

        public void Error(string text)
        {
            Write("Error", text);
        }

        public void Debug(string text)
        {
            Write("Debug", text);
        }

        public void Write(string category, string text)
        {
            if (!IsEnabled())
            {
                return;
            }
            string line = DateTime.Now.ToString(TimeFormat, CultureInfo.InvariantCulture) + Separator + category + Separator
                + (text ?? "").Replace("\r", " ").Replace("\n", " ").Replace(Separator, ' ');
            lock (Lock)
            {
                try
                {
                    if (Writer == null)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(Filename)));
                        Writer = new StreamWriter(new FileStream(Filename, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
                    }
                    Writer.WriteLine(line);
                }
                catch
                {
                    // Logging never stops the program.
                }
            }
        }

        /// <summary>
        /// Closes the file; a later entry opens it again.
        /// </summary>
        public void DeInitialize()
        {
            lock (Lock)
            {
                Writer?.Dispose();
                Writer = null;
            }
        }
    }
}
