/*
 * Produces a multicast frame that carries the unicast clear frame from StatusProtocol. Pack is
 * shared with other multicast protocols, which supply their own unicast payload.
 */
namespace MulticastRequests
{
    using System;
    using System.Collections.Generic;
    using Ptl.Device.Communication.Protocol.Multicast;
    using StatusProtocols;

    /// <summary>
    /// 组播清除 900U：bus n addr1..addrN，后接单播清除帧 10 00 00 00 00 0A 00。
    /// </summary>
    [Serializable]
    internal class MulticastFrameProtocol : IMulticastProtocol
    {
        private readonly List<byte> addressSet = new List<byte>();
        private byte busIndex;

        public void SetBusIndex(byte value)
        {
            this.busIndex = value;
        }

        public ICollection<byte> GetAddressSet()
        {
            return this.addressSet;
        }

        public byte[] ToSendData()
        {
            return Pack(this.busIndex, this.addressSet, new StatusProtocol().ToSendData());
        }

        /// <summary>
        /// 组播帧：总线号、地址个数、地址列表，然后是要送给每个地址的单播帧。
        /// </summary>
        internal static byte[] Pack(byte busIndex, ICollection<byte> addresses, byte[] unicastData)
        {
            // The capacity is exact: two header bytes, one byte per address, then the payload.
            // Example: bus 1 with addresses {3, 4} and a 7-byte payload gives 01 02 03 04 followed
            // by those 7 bytes, 11 bytes in all.
            List<byte> data = new List<byte>(2 + addresses.Count + unicastData.Length);
            data.Add(busIndex);
            // The address count is cast to a byte, so it occupies a single byte of the frame.
            data.Add((byte)addresses.Count);
            data.AddRange(addresses);
            data.AddRange(unicastData);
            return data.ToArray();
        }
    }
}
