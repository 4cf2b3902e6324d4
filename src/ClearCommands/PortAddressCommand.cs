/*
 * Builds a write command whose third byte is a base code chosen from the device type, plus a
 * caller-set offset.
 */
using System;
using System.Xml.Serialization;


using Ptl.Device;
using Ptl.Device.Communication.Command;
using Ptl.Device.Communication.Protocol.Unicast;
namespace ClearCommands
{
    [Serializable]
	class PortAddressCommand : IUnicastProtocol
	{
		
		private PtlDeviceType deviceType = PtlDeviceType.PtlMXP1O5;
		public PtlDeviceType DeviceType
        {
            get { return this.deviceType; }
            set { this.deviceType = value; }
        }

		private byte offset;
		public byte Offset
        {
            get { return this.offset; }
            set { this.offset = value; }
        }

		public byte[] ToSendData()
		{
		    byte subCmd = 0x11;
            // XIO and XMatrix port types use base 0x10; every other type, including the default
            // PtlMXP1O5, uses 0x11.
            if (this.DeviceType == PtlDeviceType.PtlXIOPort || this.DeviceType == PtlDeviceType.PtlXMatrixPort)
            {
                subCmd = 0x10;
            }

			// With the default type and offset 2 the third byte is 0x13; in an unchecked context a
			// sum above 0xFF wraps, so offset 0xF0 gives 0x01.
			return new byte[] { 0x06, 0x00, (byte)(subCmd + this.Offset), 0x00, 0x00 };
		}
	}
}
