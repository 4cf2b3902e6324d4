/*
 * Produces a fixed seven-byte frame that carries no settings, and each call returns a new array.
 */
using Ptl.Device.Communication.Protocol.Unicast;

class ClearLightsProtocol : IUnicastProtocol
{
    public byte[] ToSendData()
    {
        return new byte[]
        {
            16,
            0,0,0,0,
            10,
            0
        };
    }
}
