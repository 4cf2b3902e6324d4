/*
 * WiFi security modes coded 0 to 3, from Open to WPA2_PSK.
 */
namespace Ptl.Device.Communication.XGateConfig
{
    public enum WifiSecurityType
    {
        Open = 0x00,
        Shared = 0x01,
        WPA_PSK = 0x02,
        WPA2_PSK = 0x03,
    }
}
