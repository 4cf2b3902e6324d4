/*
 * Holds one constant, the SSID prefix string for WiFi XGate.
 */
namespace Ptl.Device.Communication.XGateConfig
{
    public static class WifiXGateConstants
    {
        public const string SsidPrefix = "DG-WIFI_";
    }
}
