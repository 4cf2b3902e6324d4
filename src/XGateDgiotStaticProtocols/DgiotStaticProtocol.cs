/*
 * Sends a fixed five-byte query and unpacks a 27-byte binary reply into dotted IP, mask, gateway
 * and DNS strings and a dashed MAC string.
 */
using System;
using Ptl.Device.Communication.Protocol.XGateProtocols;
using Ptl.Device.Communication.XGateSettings;

namespace XGateDgiotStaticProtocols
{
    /// <summary>
    /// XGate-Wifi静态配置工具协议
    /// </summary>
    internal class DgiotStaticProtocol : IXGateProtocol<DgiotStatic>
    {
        #region 解包
        public DgiotStatic FromReceivedData(byte[] p)
        {
            DgiotStatic result = new DgiotStatic();
            // A null reply or any other length returns an object with unset fields instead of
            // throwing.
            if (p != null && p.Length == 27)
            {
                byte[] ips = new byte[4];
                Array.Copy(p, 5, ips, 0, ips.Length);
                result.IP = ips[0] + "." + ips[1] + "." + ips[2] + "." + ips[3]; 

                ips = new byte[4];
                Array.Copy(p, 9, ips, 0, ips.Length);
                result.Mask = ips[0] + "." + ips[1] + "." + ips[2] + "." + ips[3]; 

                ips = new byte[4];
                Array.Copy(p, 13, ips, 0, ips.Length);
                result.Gateway = ips[0] + "." + ips[1] + "." + ips[2] + "." + ips[3]; 

                ips = new byte[4];
                Array.Copy(p, 17, ips, 0, ips.Length);
                result.DNS = ips[0] + "." + ips[1] + "." + ips[2] + "." + ips[3]; 

                byte[] macBytes = new byte[6];
                Array.Copy(p, 21, macBytes, 0, macBytes.Length);
                // The six bytes from offset 21 end the 27-byte frame. BitConverter.ToString gives
                // uppercase hex pairs joined by dashes, such as "00-1A-2B-3C-4D-5E".
                result.MAC = BitConverter.ToString(macBytes);
            }
            return result;
        }
        #endregion

        public byte[] ToSendData()
        {
            byte[] r = {0x03, 0x00, 0x08, 0x00, 0x00};
            return r;
        }
    }
}
