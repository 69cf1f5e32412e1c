/*
 * Appends timestamped, tagged lines to one log file and can also echo them to the console. All of
 * its state is static and guarded by one lock. A write made before InitLog sets up the defaults on
 * first use.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace BrilaLix.renviNo.Common
{
    public static class Logger
    {
        static readonly object s_Lock = new object();
        static string s_LogFile;
        static string s_Tag;
        static bool s_WriteToConsole;

        /// <summary>
        /// A null file means "tag.log" in the temp folder; a null tag means the process name.
        /// </summary>
        public static void InitLog(string logFile, string tag, bool writeToConsole)
        {
            lock (s_Lock)
            {
                s_Tag = tag ?? Process.GetCurrentProcess().ProcessName;
                s_LogFile = logFile ?? Path.Combine(Path.GetTempPath(), s_Tag + ".log");
                s_WriteToConsole = writeToConsole;
            }
        }

        public static void Info(string message)
        {
            Write("INFO", message);
        }

        public static void Error(string message)
        {
            Write("ERROR", message);
        }

        static void Write(string level, string message)
        {
            // Monitor locks are reentrant for the same thread, so calling InitLog while this lock
            // is held does not deadlock.
            lock (s_Lock)
            {
                if (s_LogFile == null)
                {
                    InitLog(null, null, false);
                }
                // With tag "tests" and level INFO, the line ends in "tests INFO: first message",
                // as the tests check.
                var line = String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}: {3}", DateTime.Now, s_Tag, level, message);
                // AppendAllText opens and closes the file on each call. An I/O failure throws out
                // to the caller of Info or Error.
                File.AppendAllText(s_LogFile, line + Environment.NewLine);
                if (s_WriteToConsole)
                {
                    Console.WriteLine(line);
                }
            }
        }
    }
}
