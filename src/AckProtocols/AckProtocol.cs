/*
 * Sends a fixed five-byte request and reports success when the reply is exactly two bytes long,
 * whatever those bytes hold.
 */
using System;

using Ptl.Device.Communication.Protocol.Unicast;
namespace AckProtocols
{
    [Serializable]
	internal class AckProtocol : IUnicastProtocol<bool>
	{
		public byte[] ToSendData()
		{
			return new byte[] { 0x03, 0x00, 0x00, 0x00, 0x01 };
		}

		public bool FromReceivedData(byte[] data)
		{
			return data != null && data.Length == 0x02;
		}
	}
}
