/*
 * Requests a four-byte identifier and returns it as an uppercase hex string with its two byte
 * pairs swapped.
 */
using System;
using System.Xml.Serialization;


using Ptl.Device.Communication.Command;
using Ptl.Device.Communication.Protocol.Unicast;
namespace HexIdentifiers
{
    internal class HexIdProtocol : IUnicastProtocol<string>
	{


		public byte[] ToSendData()
		{
			return new byte[] { 0x03, 0x00, 0x00, 0x00, 0x02 };
		}

		 public string FromReceivedData(byte[] data)
		{
			string result = string.Empty;
			if (data != null && data.Length >= 0x06)
			{
				// Bytes 4–5 come before bytes 2–3, so the reply 00 00 AA BB CC DD yields
				// "CCDDAABB"; fewer than six bytes gives an empty string.
				result = BitConverter.ToString(new byte[] { data[0x04], data[0x05], data[0x02], data[0x03] }).Replace("-", string.Empty);
			}
			return result;
		}


	}
}
