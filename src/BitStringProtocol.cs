/*
 * Sends a fixed five-byte request and decodes a fifteen-byte reply into a 100-character string of
 * '0' and '1', one character per bit.
 */
using System;
using Ptl.Device.Communication.Protocol.Unicast;

class BitStringProtocol : IUnicastProtocol<string>
{
    public string FromReceivedData(byte[] e)
    {
        if (e.Length != 15)
        {
            throw new Exception("GetModelDigitalParticipate cmd length is not right");
        }
        string s = string.Empty;
        for (int i = 2; i < e.Length; i++)
        {
            string  deviceString = Convert.ToString(e[i], 2);
            deviceString = deviceString.PadLeft(8, '0');
            // Reading the padded digits backwards puts each byte's least significant bit first, so
            // 5 becomes 00000101 and is appended as 10100000.
            for (int k = deviceString.Length; k > 0; k--)
            {
                s += deviceString[k - 1];
            }
        }
        // Bytes 2 to 14 give 104 bits, and the last four are cut.
        s = s.Substring(0, 100);

        return s;
    }
    
    public byte[] ToSendData()
    {
        return new byte[]
            {
                3,
                0,0,0,
                3
            };
    }
}
