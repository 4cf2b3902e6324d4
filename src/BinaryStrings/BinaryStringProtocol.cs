/*
 * Sends a fixed request with 0x08 in its third byte and returns reply byte 2 as an eight-digit
 * binary string.
 */
using System;
using System.Xml.Serialization;


using Ptl.Device.Communication.Command;
using Ptl.Device.Communication.Protocol.Unicast;
namespace BinaryStrings
{
    [Serializable]
	internal class BinaryStringProtocol : IUnicastProtocol<string>
	{
		public byte[] ToSendData()
		{
			return new byte[] { 0x02, 0x00, 0x08, 0x00, 0x08 };
		}

		//return binary
		 public string FromReceivedData(byte[] data)
		{
			string result = string.Empty;
			// A length above two means index 2 exists; any shorter or null reply leaves the result
			// empty.
			if (data != null && data.Length > 0x02)
			{
				result = Convert.ToString(data[0x02], 2).PadLeft(0x08, '0');
			}
			return result;
		}
	}
}
