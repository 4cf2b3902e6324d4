/*
 * Builds a frame that carries a port number and up to ten IPv4 host addresses. It has a fixed
 * five-byte header, a length byte, the port in two bytes, then four bytes per host. Security must
 * be set before ToSendData, because the field starts null and the setter refuses null.
 */
using System;
using System.Net;

using Ptl.Device.Communication.XGateSettings;

namespace SecurityProtocols
{
    /// <summary>
    /// 通信安全配置 协议
    /// </summary>
    [Serializable]
    internal class CommunicationSecurityProtocol : Ptl.Device.Communication.Protocol.XGateProtocols.IXGateProtocol
    {
        #region Ptl.Device.Communication.Protocol.XGateProtocols.IXGateProtocol 成员

        private CommunicationSecurity m_Param;

        public CommunicationSecurity Security
        {
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value不能为null。");
                }

                m_Param = value; 
            }
            get
            {
                return m_Param;
            }
        }

        public byte[] ToSendData()
        {
            // Hosts past the tenth are dropped. With 2 hosts the frame is 16 bytes and the length
            // byte is 10.
            byte[] sendData = new byte[8 + Math.Min(Security.HostIPs.Count, 10) * 4];

            sendData[0] = 0x10;
            sendData[1] = 0x00;
            sendData[2] = 0x03;
            sendData[3] = 0x00;
            sendData[4] = 0x00;
            sendData[5] = (byte)(sendData.Length - 6);

            // The port is written high byte first, so 8080 becomes 31 and then 144.
            sendData[6] = (byte)(Security.Port / 256);
            sendData[7] = (byte)(Security.Port % 256);

            int index = 8;

            for (int i = 0; i < m_Param.HostIPs.Count && i < 10; i++)
            {
                // A string that is not an address throws FormatException. Only the first four
                // address bytes are copied.
                byte[] ipAddressBytes = IPAddress.Parse(Security.HostIPs[i]).GetAddressBytes();

                sendData[index++] = ipAddressBytes[0];
                sendData[index++] = ipAddressBytes[1];
                sendData[index++] = ipAddressBytes[2];
                sendData[index++] = ipAddressBytes[3];
            }
            return sendData;
        }

        #endregion
    }
}
