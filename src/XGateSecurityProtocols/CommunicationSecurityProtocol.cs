/*
 * Sends a fixed five-byte query and decodes the reply into a port number and a list of host IPv4
 * addresses.
 */
using System;
using System.Net;
using Ptl.Device.Communication.Protocol.XGateProtocols;
using Ptl.Device.Communication.XGateSettings;

namespace XGateSecurityProtocols
{
    /// <summary>
    /// 读安全配置协议/心跳协议
    /// </summary>
    [Serializable]
    internal class CommunicationSecurityProtocol : IXGateProtocol<CommunicationSecurity>
    {
        public byte[] ToSendData()
        {
            //第三个字节为3，不是4
            byte[] r = {0x03, 0x00, 0x03, 0x00, 0x00};
            return r;
        }

        public CommunicationSecurity FromReceivedData(byte[] p)
        {
            if (p == null)
            {
                throw new ArgumentNullException("p");
            }
            CommunicationSecurity result = new CommunicationSecurity();
            // p[5] counts the port bytes plus the address bytes, so removing the two port bytes
            // and dividing by four gives the address count: 10 gives 2.
            int count = (p[5] - 0x02) / 4;
            // The port is big-endian: bytes 0x1F, 0x90 give 8080.
            result.Port = p[6] * 256 + p[7];
            int index = 8;
            // The loop also stops when fewer than four bytes remain, so a short reply yields fewer
            // addresses.
            for (int i = 0; i < count && index + 4 <= p.Length; i++)
            {
                string ip = new IPAddress(new byte[] {p[index++], p[index++], p[index++], p[index++]}).ToString();
                result.HostIPs.Add(ip);
            }
            return result;
        }
    }
}
