/*
 * WiFi encryption choices for XGate configuration, coded 0 to 3.
 */
namespace Ptl.Device.Communication.XGateConfig
{
    public enum WifiEncryptionType
    {
        None = 0x00,
        WEP = 0x01,
        TKIP = 0x02,
        AES = 0x03,
    }
}
