/*
 * Sends a fixed five-byte request and wraps a reply in MTCGetRunStatusResult only when it is not
 * null and exactly five bytes long, otherwise returning null.
 */
using Ptl.Device;
using Ptl.Device.Communication.Protocol.Unicast;

class MtcRunStatusProtocol : IUnicastProtocol<MTCGetRunStatusResult>
{
    public MTCGetRunStatusResult FromReceivedData(byte[] e)
    {
        MTCGetRunStatusResult m = null;
        if (e != null && e.Length == 5)
        {
            m = new MTCGetRunStatusResult(e);
        }
        return m;
    }
    
    public byte[] ToSendData()
    {
        return new byte[] 
        {
            3,
            1,
            255,
            0,
            13
        };
    }

}
