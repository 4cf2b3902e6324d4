/*
 * Sends a fixed five-byte query and decodes the reply into a signal strength byte and an ASCII
 * access point name.
 */
using System;
using System.Text;
using Ptl.Device.Communication.Protocol.XGateProtocols;
using Ptl.Device.Communication.XGateSettings;

namespace XGateApRssiProtocols
{
    /// <summary>
    /// XGate读取心跳包协议
    /// </summary>
    [Serializable]
    internal class ApRssiProtocol : IXGateProtocol<APAndRSSI>
    {
        public byte[] ToSendData()
        {
            byte[] r = {0x03, 0x00, 0x05, 0x00, 0x00};
            return r;
        }

        public APAndRSSI FromReceivedData(byte[] p)
        {
            APAndRSSI result = new APAndRSSI();
            // A null reply, or one of 7 bytes or fewer, leaves the result at its defaults. The
            // name is read only if its length byte fits: p[6]=4 needs at least 11 bytes.
            if (p != null && p.Length > 7)
            {
                result.RSSI = p[5];
                var apNameLen = p[6];
                if(p.Length >= 7 + apNameLen)
                {
                    result.AP = Encoding.ASCII.GetString(p, 7, apNameLen);
                }
            }
            return result;
        }
    }
}
