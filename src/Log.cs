using System;
using System.IO;

namespace VelneVo
{
    public enum LogType
    {
        Error
    }

    /// <summary>
    /// Appends timestamped lines to VelneVo.log in the program's folder. The engine's callbacks
    /// log from their own threads, so writes are serialised by a lock.
    /// </summary>
    public static class Log
    {
        private static readonly object locker = new object();
        private static readonly string logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VelneVo.log");

        public static void WriteLog(LogType type, string text)
        {
            lock (locker)
            {
                File.AppendAllText(logPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + type + "] " + text + Environment.NewLine);
            }
        }
    }
}
