/*
 * Builds the frame that sends a bus index and a list of up to 50 one-byte addresses: a four-byte
 * fixed header, the bus index, a count byte, then the addresses. AddressRange must be set before
 * ToSendData runs, because the field starts null and the setter refuses null.
 */
using System;

using Ptl.Device.Communication.XGateSettings;

namespace AddressRangeProtocols
{
    /// <summary>
    /// 修改指定输入口地址 协议
    /// </summary>
    [Serializable]
    internal class AddressRangeProtocol : Ptl.Device.Communication.Protocol.XGateProtocols.IXGateProtocol
    {
        #region Ptl.Device.Communication.Protocol.XGateProtocols.IXGateProtocol 成员

        private DeviceAddressRange m_Param;

        public DeviceAddressRange AddressRange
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
            // Addresses past the fiftieth are dropped. With 3 addresses the array is 9 bytes long.
            byte[] sendData = new byte[6 + Math.Min(AddressRange.Addresses.Count, 50)];

            sendData[0] = 0x10;
            sendData[1] = 0x00;
            sendData[2] = 0x04;
            sendData[3] = 0x00;

            sendData[4] = AddressRange.BusIndex;
            // The count byte is the length minus the six header bytes, so 3 in the example above,
            // and never more than 50.
            sendData[5] = (byte)(sendData.Length - 6);

            int index = 6;
            for (int i = 0; i < AddressRange.Addresses.Count && i < 50; i++)
            {
                sendData[index++] = AddressRange.Addresses[i];
            }
            return sendData;
        }

        #endregion
    }
}
