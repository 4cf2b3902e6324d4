/*
 * Builds a request frame that carries one caller-set byte, and turns the reply into a
 * DeviceAddressRange holding a bus index and a counted list of one-byte addresses.
 */
using System;
using Ptl.Device.Communication.Protocol.XGateProtocols;
using Ptl.Device.Communication.XGateSettings;

namespace XGateAddressRangeProtocols
{
    /// <summary>
    /// 读iControl channel上的设备
    /// </summary>
    [Serializable]
    internal class DeviceAddressRangeProtocol : IXGateProtocol<DeviceAddressRange>
    {
        public byte Value { get; set; }

        public byte[] ToSendData()
        {
            return new byte[] {0x03, 0x00, 0x04, 0x00, Value};
        }

        /// <summary>
        /// In the reply, p[4] is the bus index, p[5] the address count, and addresses start at
        /// p[6]. The loop also stops at the array end, so a count of 5 with only 3 bytes left
        /// yields 3 addresses.
        /// </summary>
        public DeviceAddressRange FromReceivedData(byte[] p)
        {
            if (p == null)
            {
                throw new ArgumentNullException("p");
            }
            DeviceAddressRange result = new DeviceAddressRange();
            result.BusIndex = p[4];
            var count = p[5];
            var i = 6;
            for (int j = 0; j < count && i < p.Length; j++)
            {
                byte addr = p[i++];
                result.Addresses.Add(addr);
            }
            return result;
        }
    }
}
