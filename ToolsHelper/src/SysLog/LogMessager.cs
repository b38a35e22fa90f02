/*
 * Formats each message as one line with the local time to the millisecond and the type's name. The
 * line is appended to a file named for today's date (yyyyMMdd.log) in a Log folder under
 * Tools.GetTempPath; the one-argument overloads only pick the type.
 */
using System;
using System.IO;

namespace ToolsHelper.SysLog
{
    /// <summary>
    /// Appends timestamped lines to the day's log file under the app's temp folder.
    /// </summary>
    public class LogMessager
    {
        public enum LogMessageType
        {
            Normal,
            Info,
            /// <summary>
            /// INFO and ERROR are aliases with the same values as Info and Error, so either
            /// spelling logs the same type.
            /// </summary>
            INFO = Info,
            Error,
            ERROR = Error,
        }

        private static readonly object _fileLock = new object();

        public static void Write(string msg)
        {
            Write(msg, LogMessageType.Normal);
        }

        public static void WriteInfo(string msg)
        {
            Write(msg, LogMessageType.Info);
        }

        public static void Write(string msg, LogMessageType type)
        {
            try
            {
                string folder = Path.Combine(ToolsHelper.Tool.Tools.GetTempPath(), "Log");
                Directory.CreateDirectory(folder);
                string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, type, msg, Environment.NewLine);
                lock (_fileLock)
                {
                    File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd") + ".log"), line);
                }
            }
            catch (Exception)
            {
                // Logging must never break the caller.
            }
        }
    }
}
