/*
 * Sends a fixed status request and reports true only for a three-byte reply whose third byte is
 * 0x01.
 */
using System;

using Ptl.Device.Communication.Protocol.Unicast;
namespace StateAcks
{
    [Serializable]
	internal class StateAckProtocol : IUnicastProtocol<bool>
	{
		public byte[] ToSendData()
		{
			return new byte[] { 0x03, 0x00, 0x00, 0x00, 0x03 };
		}

		public bool FromReceivedData(byte[] data)
		{
			return data != null && data.Length == 0x03 && data[2] == 0x01;
		}
	}
}
