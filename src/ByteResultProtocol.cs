/*
 * Sends a fixed five-byte request and reads the reply's fourth byte as the result, returning 0 for
 * any reply that is not exactly four bytes long.
 */
using Ptl.Device.Communication.Protocol.Unicast;

class ByteResultProtocol : IUnicastProtocol<byte>
{
    public byte FromReceivedData(byte[] e)
    {
        byte addressCount = 0;
        if (e.Length == 4)
        {
            addressCount = e[3];
        }
        return addressCount;
    }
    
    public byte[] ToSendData()
    {
        return new byte[]
            {
                3,
                0,
                1,
                0,
                10
            };
    }
}
