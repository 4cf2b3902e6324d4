/*
 * Appends timestamped log lines to a daily file, and per-level switches decide what gets written.
 * Every public write method leads into the three-argument Write, which filters by level, formats
 * one line and appends it under a lock that Delete also takes, so a cleanup in one instance cannot
 * interleave with a write. Settings are plain properties read on each call, so a change to
 * Directory or to a switch applies from the next line.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Ptl.Device.Log
{
    /// <summary>
    /// 文本文件日志：每天一个文件，写在 Directory 目录下。
    /// </summary>
    public class DefaultTextFileLogger : ILogger
    {
        /// <summary>
        /// Serializes Write and Delete within this instance only; other instances or processes
        /// appending to the same file do not take it.
        /// </summary>
        private readonly object writeLock = new object();

        public DefaultTextFileLogger()
        {
            this.Directory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            this.IsInformationEnabled = true;
            this.IsWarningEnabled = true;
            this.IsErrorEnabled = true;
        }

        /// <summary>
        /// 获取或设置日志目录。
        /// </summary>
        public string Directory { get; set; }

        public bool IsInformationEnabled { get; set; }

        public bool IsWarningEnabled { get; set; }

        public bool IsErrorEnabled { get; set; }

        /// <summary>
        /// 写入通信数据，按调试级别记录。
        /// </summary>
        public void Write(string source, string message)
        {
            this.Write(source, message, LogLevel.Debug);
        }

        public void WriteDebug(string source, string message)
        {
            this.Write(source, message, LogLevel.Debug);
        }

        public void Log(string source, string message)
        {
            this.Write(source, message, LogLevel.Information);
        }

        public void Write(string source, string message, LogLevel level)
        {
            // Only these three levels can be switched off; Debug and any other level always pass,
            // so the two-argument Write and WriteDebug are never filtered.
            if ((level == LogLevel.Information && !this.IsInformationEnabled)
                || (level == LogLevel.Warning && !this.IsWarningEnabled)
                || (level == LogLevel.Error && !this.IsErrorEnabled))
            {
                return;
            }

            DateTime now = DateTime.Now;
            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}{4}", now, level, source, message, Environment.NewLine);
            lock (this.writeLock)
            {
                System.IO.Directory.CreateDirectory(this.Directory);
                // The file name comes from the same now as the line, so a line written just before
                // midnight lands in the file matching its own timestamp. The file is opened,
                // appended and closed for each line, and FileShare.ReadWrite lets others keep it
                // open meanwhile.
                using (StreamWriter writer = new StreamWriter(new FileStream(Path.Combine(this.Directory, now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log"), FileMode.Append, FileAccess.Write, FileShare.ReadWrite), Encoding.UTF8))
                {
                    writer.Write(line);
                }
            }
        }

        /// <summary>
        /// 删除最后写入时间早于 expiryDate 的日志文件。
        /// </summary>
        public void Delete(DateTime expiryDate)
        {
            lock (this.writeLock)
            {
                if (!System.IO.Directory.Exists(this.Directory))
                {
                    return;
                }

                foreach (string file in System.IO.Directory.GetFiles(this.Directory, "*.log"))
                {
                    // Age is judged by last write time, not by the date in the name, so a file
                    // appended to recently survives. An exception from File.Delete ends the loop
                    // and leaves the remaining files.
                    if (File.GetLastWriteTime(file) < expiryDate)
                    {
                        File.Delete(file);
                    }
                }
            }
        }
    }
}
