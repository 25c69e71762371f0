/*
 * Appends timestamped trace lines to one log file in the temp folder, through a single shared
 * TraceLogger. Each level method hands its text to Write. Write adds the time and a level tag,
 * then appends under a lock, so lines from concurrent threads of this process never interleave. An
 * exception is written with its full ToString, stack trace included.
 */
namespace LormeRia.Utilities
{
    using System;
    using System.Globalization;
    using System.IO;

    /// <summary>
    /// Singleton trace writer. Every line goes, timestamped, to LormeRia.log in the user's temp
    /// folder.
    /// </summary>
    public sealed class Tracing
    {
        private static readonly Tracing instance = new Tracing();

        private Tracing()
        {
            // The file is only named here; File.AppendAllText creates it on the first write.
            this.Logger = new TraceLogger(Path.Combine(Path.GetTempPath(), "LormeRia.log"));
        }

        public static Tracing Instance
        {
            get { return instance; }
        }

        public TraceLogger Logger { get; private set; }

        public class TraceLogger
        {
            private readonly object _lock = new object();
            private readonly string _logFile;

            internal TraceLogger(string logFile)
            {
                this._logFile = logFile;
            }

            public void TraceVerbose(string format, params object[] args)
            {
                this.Write("VERBOSE", format, args);
            }

            public void TraceInformation(string format, params object[] args)
            {
                this.Write("INFO", format, args);
            }

            public void TraceWarning(string format, params object[] args)
            {
                this.Write("WARNING", format, args);
            }

            public void TraceError(string format, params object[] args)
            {
                this.Write("ERROR", format, args);
            }

            public void TraceException(Exception exception)
            {
                // Passes null arguments, so braces in the exception text are not taken as format
                // items.
                this.Write("ERROR", exception.ToString(), null);
            }

            public void TraceException(Exception exception, string format, params object[] args)
            {
                // The caller's text is formatted first. The exception is then added unformatted on
                // the next line.
                this.Write("ERROR", Format(format, args) + Environment.NewLine + exception, null);
            }

            /// <summary>
            /// The text is formatted only when arguments are given, so a message holding braces
            /// can be traced as it is.
            /// </summary>
            private static string Format(string format, object[] args)
            {
                // Example: ("Starting '{0}' {1}", file, args) fills both items. "a {b}" with no
                // arguments comes back unchanged, where string.Format would throw FormatException.
                return (args == null || args.Length == 0) ? format : string.Format(CultureInfo.InvariantCulture, format, args);
            }

            private void Write(string level, string format, object[] args)
            {
                // Gives local time to the millisecond, the level in brackets and the message,
                // ending in a newline so each call writes one line.
                string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}",
                    DateTime.Now, level, Format(format, args), Environment.NewLine);
                lock (this._lock)
                {
                    // Only IOException is caught; other failures, such as a denied path, reach the
                    // caller.
                    try
                    {
                        File.AppendAllText(this._logFile, line);
                    }
                    catch (IOException)
                    {
                        // Another instance may hold the file for a moment; the line is dropped.
                    }
                }
            }
        }
    }
}
