/*
 * Encodes configuration requests as ASCII text, framed by 0x02 0x05 at the start and 0x03 at the
 * end, and checks replies framed by 0x02 0x06 and 0x03. Each request starts with a four-character
 * command code and then the MAC with its dashes removed. The remaining fields have fixed widths:
 * IPs as twelve zero-padded digits, and text padded or cut to a set length. Replies are checked by
 * exact length and byte positions. Verify compares the echoed MAC with the entity passed in, so
 * the entity used to build a request goes to the matching Validate call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Ptl.Device.Communication.XGateConfig;

namespace XGateConfigCodec
{
    /// <summary>
    /// XGate配置工具协议
    /// </summary>
    internal static class XGateConfigPacketCodec
    {
        private static readonly Encoding ascii = Encoding.ASCII;

        #region XGate配置工具 协议 组包

        #region 组包

        /// <summary>
        /// 设置设备序列号
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public static byte[] BuildSerialNumberRequest(XGateConfigEntity e)
        {
            List<byte> l = new List<byte>();
            l.AddRange(ascii.GetBytes("6324"));
            // A MAC "AA-BB-CC-DD-EE-FF" becomes the twelve characters "AABBCCDDEEFF"; a null MAC
            // throws from Replace.
            l.AddRange(ascii.GetBytes(RemoveSplitter(e.MAC)));
            // The serial number field is always 30 characters and the password 10, so fields can
            // be sliced by position.
            l.AddRange(ascii.GetBytes(ConvertString(e.SerialNumber, 30)));
            l.AddRange(ascii.GetBytes(ConvertString(e.OldPassword, 10)));
            return Package(l);
        }

        /// <summary>
        /// 通用查询
        /// </summary>
        /// <returns></returns>
        public static byte[] BuildDiscoveryRequest()
        {
            List<byte> l = new List<byte>();
            l.AddRange(ascii.GetBytes("6330"));
            // Sixteen zero characters stand in the MAC position; RemoveSplitter leaves them
            // unchanged because they contain no dashes.
            l.AddRange(ascii.GetBytes(RemoveSplitter("0000000000000000")));
            return Package(l);
        }

        /// <summary>
        /// 设置网络参数
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public static byte[] BuildNetworkSettingsRequest(XGateConfigEntity e)
        {
            List<byte> l = new List<byte>();
            l.AddRange(ascii.GetBytes("6374"));
            l.AddRange(ascii.GetBytes(RemoveSplitter(e.MAC)));
            l.AddRange(ascii.GetBytes(ConvertIP(e.IP)));
            l.AddRange(ascii.GetBytes(ConvertIP(e.Mask)));
            l.AddRange(ascii.GetBytes(ConvertIP(e.Gateway)));
            l.AddRange(ascii.GetBytes(ConvertString(e.OldPassword, 10)));
            l.AddRange(ascii.GetBytes(ConvertString(e.NewPassword, 10)));
            return Package(l);
        }

        /// <summary>
        /// 复位网络参数
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public static byte[] BuildAuthenticateRequest(XGateConfigEntity e)
        {
            List<byte> l = new List<byte>();
            l.AddRange(ascii.GetBytes("6380"));
            l.AddRange(ascii.GetBytes(RemoveSplitter(e.MAC)));
            l.AddRange(ascii.GetBytes(ConvertString(e.OldPassword, 10)));
            return Package(l);
        }

        /// <summary>
        /// 包装协议
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private static byte[] Package(IEnumerable<byte> e)
        {
            // The payload sits between 0x02 0x05 and a closing 0x03.
            List<byte> l = new List<byte> {0x02, 0x05};
            l.AddRange(e);
            l.Add(0x03);
            return l.ToArray();
        }

        #endregion

        #region 解包

        public static bool ValidateSerialNumberResponse(XGateConfigEntity e, byte[] r)
        {
            return Verify("6324", e, r);
        }

        public static XGateConfigEntity ParseDeviceInfo(byte[] r)
        {
            // Only a reply of exactly 113 bytes is examined; any other length, or null, gives
            // null.
            if (r != null && r.Length == 113)
            {
                string cmdCode = ascii.GetString(r, 2, 1);
                if (r[0] == 0x02 && r[1] == 0x06 && cmdCode == "6330" && r[112] == 0x03)
                {
                    // Fixed offsets: MAC (12 characters) at 3; IP, mask and gateway (12 digits
                    // each) at 15, 27 and 39; device type (20) at 51; version (10) at 71; serial
                    // number (30) at 81; password flag at 111. Text fields are trimmed of padding
                    // spaces.
                    XGateConfigEntity result = new XGateConfigEntity
                    {
                        MAC = ConvertMAC(ascii.GetString(r, 3, 12)),
                        IP = FormatIP(ascii.GetString(r, 15, 12)),
                        Mask = FormatIP(ascii.GetString(r, 27, 12)),
                        Gateway = FormatIP(ascii.GetString(r, 39, 12)),
                        DeviceType = ascii.GetString(r, 51, 20).Trim(),
                        Version = ascii.GetString(r, 71, 10).Trim(),
                        SerialNumber = ascii.GetString(r, 81, 30).Trim(),
                        HasPassword = ConvertExistPassword(ascii.GetString(r, 111, 1))
                    };
                    return result;
                }
            }
            return null;
        }

        public static bool ValidateNetworkSettingsResponse(XGateConfigEntity e, byte[] r)
        {
            return Verify("6374", e, r);
        }

        public static bool ValidateAuthenticateResponse(XGateConfigEntity e, byte[] r)
        {
            return Verify("6380", e, r);
        }

        /// <summary>
        /// 验证
        /// </summary>
        /// <param name="code"></param>
        /// <param name="e"></param>
        /// <param name="r"></param>
        /// <returns></returns>
        private static bool Verify(string code, XGateConfigEntity e, byte[] r)
        {
            // A 17-byte reply holds framing bytes at 0, 1 and 16, the code position at 2, the
            // twelve-character MAC at 3 and a flag at 15. All checks must hold together; null
            // input or any other length gives false.
            if (e != null && r != null && r.Length == 17)
            {
                string cmdCode = ascii.GetString(r, 2, 1);
                string mac = ascii.GetString(r, 3, 12);
                bool result = ConvertExistPassword(ascii.GetString(r, 15, 1));
                return r[0] == 0x02 && r[1] == 0x06 && cmdCode == code && mac == RemoveSplitter(e.MAC) && result &&
                       r[16] == 0x03;
            }
            return false;
        }

        #endregion

        #region 转换

        private static string RemoveSplitter(string s)
        {
            return s.Replace("-", string.Empty);
        }

        private static string ConvertIP(string ip)
        {
            string[] s = ip.Split('.');
            return s[0].PadLeft(3, '0') + s[1].PadLeft(3, '0') + s[2].PadLeft(3, '0') + s[3].PadLeft(3, '0');
        }

        private static string ConvertBoolean(bool b)
        {
            if (!b)
                return "0";
            return "1";
        }

        private static string ConvertMAC(string p)
        {
            // Splits twelve characters into six pairs joined by dashes, so "AABBCCDDEEFF" becomes
            // "AA-BB-CC-DD-EE-FF".
            return string.Format(CultureInfo.InvariantCulture, "{0}-{1}-{2}-{3}-{4}-{5}", p.Substring(0, 2),
                p.Substring(2, 2), p.Substring(4, 2), p.Substring(6, 2), p.Substring(8, 2),
                p.Substring(10, 2));
        }

        private static string FormatIP(string ip)
        {
            return
                string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}", Convert.ToInt32(ip.Substring(0, 3), CultureInfo.InvariantCulture), Convert.ToInt32(ip.Substring(3, 3), CultureInfo.InvariantCulture),
                              Convert.ToInt32(ip.Substring(6, 3), CultureInfo.InvariantCulture), Convert.ToInt32(ip.Substring(9, 3), CultureInfo.InvariantCulture));
        }

        private static bool ConvertExistPassword(string p)
        {
            // Only the character "1" counts as true; anything else, including a space, is false.
            return p == "1";
        }

        /// <summary>
        /// 将字符串转换为指定个数的字节(byte)
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private static string ConvertString(string s, int count)
        {
            // Pads with spaces, then truncates, so the result is exactly count characters. With
            // count 10, "abc" gets seven trailing spaces and a 12-character string is cut to 10.
            s = s.PadRight(count, ' ');
            s = s.Substring(0, count);
            return s;
        }

        #endregion

        #endregion
    }
}
