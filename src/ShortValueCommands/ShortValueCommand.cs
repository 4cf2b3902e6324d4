/*
 * Sends a write command carrying 0xC1 and a 16-bit Value in its last two bytes.
 */
using System;

using Ptl.Device.Communication.Protocol.Unicast;
namespace ShortValueCommands
{
    internal class ShortValueCommand : IUnicastProtocol
	{
		private ushort value;
		public ushort Value
		{
			get { return this.value; }
			set { this.value = value; }
		}

		public byte[] ToSendData()
		{
			byte[] valueBytes = BitConverter.GetBytes(this.Value);
			// BitConverter follows the machine's byte order, so on a little-endian host this puts
			// the high byte first: 0x1234 is sent as 12 34.
			return new byte[] { 0x06, 0x00, 0xC1, valueBytes[1], valueBytes[0] };
		}
	}
}
