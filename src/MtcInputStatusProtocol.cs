/*
 * Sends a fixed five-byte request and wraps a reply in MTCGetInputStatusResult only when it is not
 * null and exactly five bytes long, otherwise returning null.
 */
using Ptl.Device;
using Ptl.Device.Communication.Protocol.Unicast;

class MtcInputStatusProtocol : IUnicastProtocol<MTCGetInputStatusResult>
{
    public MTCGetInputStatusResult FromReceivedData(byte[] e)
    {
        MTCGetInputStatusResult m = null;
        if (e != null && e.Length == 5)
        {
            m = new MTCGetInputStatusResult(e);
        }
        return m;
    }
    
    public byte[] ToSendData()
    {
        return new byte[] 
        {
            3,
            2,
            255,
            0,
            13
        };
    }

}
