/*
 * Its client name equals PTLConstants.ComunicationClientNullParam, so both give the same exception
 * parameter text.
 */
namespace Ptl.Device.Properties
{
    /// <summary>
    /// 命令共用的参数名称和日志来源分隔符。
    /// </summary>
    internal static class Global
    {
        public const string CommunicationClientNull = "client";
        public const string LogInterface = " - ";
    }
}
