/*
 * Appends one line per error, a local timestamp, "ERROR" and the message, to a log file in the
 * application's base directory. The lock keeps concurrent callers in this process from
 * interleaving their lines.
 */
using System;
using System.IO;

namespace HouseClient
{
    /// <summary>Writes errors to Nortaza.log beside the program.</summary>
    public static class LogManager
    {
        private static readonly object _lock = new object();

        public static void Error(string message)
        {
            // AppendAllText creates the file when missing; a write failure throws to the caller.
            lock (_lock)
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Nortaza.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " ERROR " + message + Environment.NewLine);
        }
    }
}
