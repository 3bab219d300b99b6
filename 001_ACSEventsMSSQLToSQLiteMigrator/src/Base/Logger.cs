/*
 * All overloads end in the string one, which appends under one lock so lines from several threads
 * do not interleave; an exception is written through its ToString, stack trace included, on the
 * lines after the message.
 */
using System;
using System.IO;
using System.Reflection;

namespace ACSEventsMSSQLToSQLiteMigratorBase
{
    /// <summary>
    /// Appends timestamped lines to a log file beside the assembly.
    /// </summary>
    public static class Logger
    {
        private static readonly object Sync = new object();

        /// <summary>
        /// Resolved once, on the class's first use.
        /// </summary>
        private static readonly string LogFile = Path.Combine(
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ACSEventsMSSQLToSQLiteMigrator.log");

        public static void Log(string message)
        {
            lock (Sync)
            {
                File.AppendAllText(LogFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}{Environment.NewLine}");
            }
        }

        public static void Log(Exception exception)
        {
            Log(exception.ToString());
        }

        public static void Log(string message, Exception exception)
        {
            Log(message + Environment.NewLine + exception);
        }
    }
}
