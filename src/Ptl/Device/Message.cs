/*
 * Member names describe the failed check, while the values are only the parameter names reported.
 * Its communication client name differs from the "client" text in PTLConstants and Global.
 */
namespace Ptl.Device
{
    /// <summary>
    /// 参数校验失败时使用的参数名称。
    /// </summary>
    internal static class Message
    {
        public const string CommandLightIndexInvalid = "lightIndex";
        public const string LightColorsCountTooLarge = "lightColors";
        public const string LightModesCountTooLarge = "lightModes";
        public const string LightCountsCountTooLarge = "lightCounts";
        public const string CommunicationClientNull = "communicationClient";
    }
}
