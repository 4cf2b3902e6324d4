/*
 * Sends a list of up to 200 one-byte device addresses and turns the reply's bitmap into lists of
 * online and offline addresses. The caller fills Addresses before ToSendData and keeps it
 * unchanged until FromReceivedData, because reply bits are matched to the list by position.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Ptl.Device.Communication.Protocol.XGateProtocols;
using Ptl.Device.Communication.XGateSettings;

namespace XGateOnlineStatusProtocols
{
    /// <summary>
    /// 读设备在线状态协议
    /// </summary>
    [Serializable]
    internal class OnlineStatusProtocol : IXGateProtocol<DevicesOnlineStatus>
    {
        private readonly Collection<byte> addresses = new Collection<byte>();

        /// <summary>
        /// 地址列表，最大200个
        /// </summary>
        public Collection<byte> Addresses
        {
            get { return addresses; }
        }

        public byte[] ToSendData()
        {
            // Only the first 200 addresses are sent, and r[4] records how many: 250 entries give a
            // 205-byte frame with 200 in r[4].
            byte[] r = new byte[5 + Math.Min(this.Addresses.Count,200)];
            r[0] = 0x10;
            r[1] = 0x00;
            r[2] = 0xa0;
            r[3] = 0x00;
            r[4] = (byte) (r.Length - 5);
            var t = 5;
            for (int i = 0; i < Addresses.Count && i < 200; i++)
            {
                r[t++] = Addresses[i];
            }
            return r;
        }

        public DevicesOnlineStatus FromReceivedData(byte[] p)
        {
            if (p == null)
            {
                throw new ArgumentNullException("p");
            }
            DevicesOnlineStatus result = new DevicesOnlineStatus();
            List<bool> trueAddresses = new List<bool>();
            // p[4] is the number of bitmap bytes, and each byte expands to eight flags, so 25
            // bytes cover 200 addresses.
            var addressByteCount = p[4];
            var offset = 5;
            for (int i = 0; i < addressByteCount && offset < p.Length; i++)
            {
                // The most significant bit comes first: 0xA0 yields true, false, true, then five
                // false, so Addresses[0] and Addresses[2] are online.
                byte pair = p[offset++];
                //顺序不可反
                trueAddresses.Add((pair & 128) == 128);
                trueAddresses.Add((pair & 64) == 64);
                trueAddresses.Add((pair & 32) == 32);
                trueAddresses.Add((pair & 16) == 16);
                trueAddresses.Add((pair & 8) == 8);
                trueAddresses.Add((pair & 4) == 4);
                trueAddresses.Add((pair & 2) == 2);
                trueAddresses.Add((pair & 1) == 1);
            }
            for (int i = 0; i < Addresses.Count && i < 200; i++)
            {
                byte address = Addresses[i];
                // Addresses with no matching bit, because the reply was short, are counted as
                // offline.
                if (i < trueAddresses.Count && trueAddresses[i])
                    result.OnlineAddresses.Add(address);
                else
                    result.OfflineAddresses.Add(address);
            }
            return result;
        }
    }
}
