/*
 * Builds a five-byte frame with Address at index 2 and the light mode byte at index 4.
 */
using Ptl.Device.Communication.Command;
using Ptl.Device.Communication.Protocol.Unicast;
using System;

[Serializable]
class LightModeProtocol : IUnicastProtocol
{
    public byte Address { get; set; }

    private LightMode _mode = LightMode.Default;

    public LightMode GetLightMode()
    {
        return _mode ;
    }

    public void SetLightMode(LightMode e)
    {
        // Null falls back to LightMode.Default, so ToSendData can always call ToByte.
        e = e ?? LightMode.Default;
        _mode = e;
    }

    public byte[] ToSendData()
    {
        return new byte[]
        {
            6,0,
            Address,0,
            GetLightMode().ToByte()
        };
    }
}
