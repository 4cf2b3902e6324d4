/*
 * Packs the IP, mask, gateway and DNS strings of a DgiotStatic into a 21-byte frame: a fixed
 * five-byte header, then four bytes per address. The layout matches the Ethernet frame and differs
 * only in the third header byte. The MAC is not sent. Network must be set first, because the field
 * starts null.
 */
using System;
using System.Collections.Generic;

using Ptl.Device.Communication.XGateSettings;

namespace NetworkProtocols
{
    /// <summary>
    /// dgiot静态配置 协议
    /// </summary>
    internal class NetworkProtocol : Ptl.Device.Communication.Protocol.XGateProtocols.IXGateProtocol
    {
        #region Ptl.Device.Communication.Protocol.XGateProtocols.IXGateProtocol 成员

        private DgiotStatic m_Param;

        public DgiotStatic Network
        {
            set
            {
                m_Param = value;
            }
            get
            {
                return m_Param;
            }
        }

        public byte[] ToSendData()
        {
            List<byte> id = new List<byte>();
           
            string[] s = this.Network.IP.Split('.');

            id.Add(byte.Parse(s[0]));
            id.Add(byte.Parse(s[1]));
            id.Add(byte.Parse(s[2]));
            id.Add(byte.Parse(s[3]));

            s = this.Network.Mask.Split('.');

            id.Add(byte.Parse(s[0]));
            id.Add(byte.Parse(s[1]));
            id.Add(byte.Parse(s[2]));
            id.Add(byte.Parse(s[3]));

            s = this.Network.Gateway.Split('.');

            id.Add(byte.Parse(s[0]));
            id.Add(byte.Parse(s[1]));
            id.Add(byte.Parse(s[2]));
            id.Add(byte.Parse(s[3]));

            s = this.Network.DNS.Split('.');

            id.Add(byte.Parse(s[0]));
            id.Add(byte.Parse(s[1]));
            id.Add(byte.Parse(s[2]));
            id.Add(byte.Parse(s[3]));

            return new byte[] { 0x10, 0x00, 0x06, 0x00, 0x00,
                id[ 0],
                id[ 1],
                id[ 2],
                id[ 3],
                id[ 4],
                id[ 5],
                id[ 6],
                id[ 7],
                id[ 8],
                id[ 9],
                id[10],
                id[11],
                id[12],
                id[13],
                id[14],
                id[15]
            };
        }

        #endregion
    }
}
