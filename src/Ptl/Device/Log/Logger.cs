/*
 * Holds one process-wide ILogger, which starts as a DefaultTextFileLogger; the setter stores any
 * value, null included, with no locking.
 */
namespace Ptl.Device.Log
{
    /// <summary>
    /// 日志入口，默认使用文本文件日志。
    /// </summary>
    public static class Logger
    {
        private static ILogger instance = new DefaultTextFileLogger();

        /// <summary>
        /// 获取或设置当前日志记录器。
        /// </summary>
        public static ILogger Instance
        {
            get { return instance; }
            set { instance = value; }
        }
    }
}
