/*
 * Sends a fixed five-byte query and pulls an SSID and password out of the text that follows the
 * reply's five-byte header.
 */
using System;
using System.Text;
using Ptl.Device.Communication.Protocol.XGateProtocols;
using Ptl.Device.Communication.XGateSettings;

namespace XGateDgiotWifiProtocols
{
    /// <summary>
    /// XGate-Wifi配置工具协议
    /// </summary>
    internal class DgiotWifiProtocol : IXGateProtocol<DgiotWifi>
    {
        #region 解包
        public DgiotWifi FromReceivedData(byte[] p)
        {
            DgiotWifi result = new DgiotWifi();
            if (p != null && p.Length > 5)
            {
                byte[] toSet = new byte[p.Length - 5];
                Array.Copy(p, 5, toSet, 0, toSet.Length);
                // The payload after the header is decoded as UTF-8 and is parsed only if it
                // contains ";"; otherwise the result keeps its defaults.
                string s = Encoding.UTF8.GetString(toSet);
                if (s.Contains(";"))
                {
                    // The text is split on commas. The first part, with one marker text removed,
                    // becomes the SSID; the second, with another removed, becomes the password.
                    string[] configs = s.Split(new char[] { ',' });
                    result.SSID = configs[0].Replace(@"_ssidpwd.h;#define _PASSWORD ", "");
                    result.PWD = configs[1].Replace(@";#define _FILE_OFFSET", "");
                }
            }
            return result;
        }
        #endregion

        public byte[] ToSendData()
        {
            byte[] r = {0x03, 0x00, 0x07, 0x00, 0x00};
            return r;
        }
    }
}
