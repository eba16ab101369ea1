using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Ralsavel.Diagnostics
{
    /// <summary>
    /// The program's trace log: one line per call, with the time and the thread, appended to
    /// <see cref="FileName"/> (LocalApplicationData/Garvanex/Trace/&lt;process name&gt;.log).
    /// </summary>
    public static class Trace
    {
        private static readonly object SyncRoot = new object();

        // Set while a line is written, so that a first-chance exception raised by the write
        // itself is not traced again.
        [ThreadStatic]
        private static bool _writing;

        private static readonly string FileName = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Garvanex", "Trace", Process.GetCurrentProcess().ProcessName + ".log");

        public static void Write(string message)
        {
            var line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}",
                DateTime.Now, Thread.CurrentThread.ManagedThreadId, message, Environment.NewLine);
            if (_writing)
                return;
            lock (SyncRoot)
            {
                _writing = true;
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FileName));
                    File.AppendAllText(FileName, line);
                }
                catch (IOException)
                {
                    // The trace log never stops the program.
                }
                catch (UnauthorizedAccessException)
                {
                }
                finally
                {
                    _writing = false;
                }
            }
        }

        public static void Write(string format, params object[] args)
        {
            Write(string.Format(format, args));
        }

        public static void Write(Exception exception)
        {
            Write(exception == null ? "null" : exception.ToString());
        }

        /// <summary>
        /// A failed condition is written to the trace log with the caller's stack; the program goes on.
        /// </summary>
        public static void Assert(bool condition)
        {
            if (!condition)
                Write("Assertion failed" + Environment.NewLine + new StackTrace(1, true));
        }
    }
}
