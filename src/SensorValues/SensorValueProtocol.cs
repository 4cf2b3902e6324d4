/*
 * Requests a sensor reading; a reply of exactly six bytes has bytes 2–5 passed to THS_Value, and
 * any other length gives null.
 */
using System;

using Ptl.Device;
using Ptl.Device.Communication.Protocol.Unicast;
namespace SensorValues
{
    internal class SensorValueProtocol : IUnicastProtocol<THS_Value>
	{
		public THS_Value FromReceivedData(byte[] data)
		{
			THS_Value result = null;
			if (data != null && data.Length == 0x06)
			{
				byte[] valueBytes = new byte[4];
				Array.Copy(data, 0x02, valueBytes, 0x00, valueBytes.Length);
				result = new THS_Value(valueBytes);
			}
			return result;
		}

		public byte[] ToSendData()
		{
			return new byte[] { 0x03, 0x00, 0x00, 0x00, 0x0E };
		}
	}
}
