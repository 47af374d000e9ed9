using System;
using System.IO;

namespace Common
{
    /// <summary>
    /// Error log shared by every part: each error is appended, with its time and kind, to
    /// ErrorLog.txt beside the program.
    /// </summary>
    public class Log
    {
        public enum LogType
        {
            Server,
            MessageLog
        }

        private static readonly Log ins = new Log();
        private readonly object writeLock = new object();

        public static Log GetIns()
        {
            return ins;
        }

        private readonly string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ErrorLog.txt");

        public void WriteErrorLog(Exception ex, LogType logType = LogType.Server)
        {
            lock (writeLock)
            {
                File.AppendAllText(filePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{logType}] {ex}{Environment.NewLine}");
            }
        }
    }
}
