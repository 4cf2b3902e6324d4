/*
 * Asks for the static network settings with a fixed five-byte request. It parses the reply into a
 * DgiotStatic that holds the IP, mask, gateway and DNS as dotted strings and the MAC as hex text.
 */
using System;

using Ptl.Device.Communication.XGateSettings;

namespace DgiotStatusProtocols
{
    /// <summary>
    /// dgiot静态配置查询 协议
    /// </summary>
    internal class DgiotStatusProtocol : Ptl.Device.Communication.Protocol.XGateProtocols.IXGateProtocol<DgiotStatic>
    {
        #region Ptl.Device.Communication.Protocol.XGateProtocols.IXGateProtocol 成员

        public DgiotStatic FromReceivedData(byte[] receivedData)
        {
            DgiotStatic dgiotStatic = new DgiotStatic();

            // Only a reply of exactly 27 bytes is parsed. Null or any other length returns a
            // DgiotStatic with its fields unset. The fields sit back to back: IP at bytes 5–8,
            // mask at 9–12, gateway at 13–16, DNS at 17–20 and MAC at 21–26, which is the last
            // byte.
            if (receivedData != null && receivedData.Length == 0x1B)
            {
                byte[] ip = new byte[4];
                Array.Copy(receivedData, 5, ip, 0, ip.Length);
                dgiotStatic.IP = ip[0] + "." + ip[1] + "." + ip[2] + "." +  ip[3];

                byte[] mask = new byte[4];
                Array.Copy(receivedData, 9, mask, 0, mask.Length);
                dgiotStatic.Mask = mask[0] + "." + mask[1] + "." + mask[2] + "." + mask[3];

                byte[] gateway = new byte[4];
                Array.Copy(receivedData, 13, gateway, 0, gateway.Length);
                dgiotStatic.Gateway = gateway[0] + "." + gateway[1] + "." + gateway[2] + "." + gateway[3];

                byte[] dns = new byte[4];
                Array.Copy(receivedData, 17, dns, 0, dns.Length);
                dgiotStatic.DNS = dns[0] + "." + dns[1] + "." + dns[2] + "." + dns[3];

                byte[] mac = new byte[6];
                Array.Copy(receivedData, 21, mac, 0, mac.Length);
                // BitConverter joins the six bytes as upper-case hex pairs with hyphens, for
                // example 00-1A-2B-3C-4D-5E.
                dgiotStatic.MAC = BitConverter.ToString(mac);
            }

            return dgiotStatic;
        }

        public byte[] ToSendData()
        {
            return new byte[] { 0x03, 0x00, 0x06, 0x00, 0x00 };
        }

        #endregion
    }
}
