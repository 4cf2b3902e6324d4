/*
 * The command Execute methods pass these names to ArgumentNullException when their device or
 * client argument is null.
 */
namespace Ptl.Device.Language
{
    /// <summary>
    /// 命令参数校验时使用的参数名称。
    /// </summary>
    internal static class PTLConstants
    {
        public const string PTLDeviceNullParam = "device";
        public const string ComunicationClientNullParam = "client";
    }
}
