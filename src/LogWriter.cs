/*
 * Appends one timestamped line per call to log.txt in the application base directory, opening and
 * closing the file on each write.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace MelviRix.Log
{
    /// <summary>
    /// 日志记录，写入程序目录下的 log.txt
    /// </summary>
    public class LogWriter
    {
        /// <summary>
        /// 共享的日志记录实例
        /// </summary>
        public static LogWriter Instance { get; } = new LogWriter();

        private readonly string path = Path.Combine(AppContext.BaseDirectory, "log.txt");

        /// <summary>
        /// 追加一行日志：本地时间、类型、内容
        /// </summary>
        /// <param name="type"></param>
        /// <param name="message"></param>
        public void WriteToLog(EventLogEntryType type, string message)
        {
            // Locking the instance serializes appends from concurrent callers of the same writer.
            lock (this)
            {
                // The type appears by its enum name, such as Error, after a local timestamp with
                // milliseconds.
                File.AppendAllText(path, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, type, message, Environment.NewLine));
            }
        }
    }
}
