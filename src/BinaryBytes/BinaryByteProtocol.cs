/*
 * Sends a fixed five-byte request and turns the third reply byte into an eight-character binary
 * string.
 */
using System;
using System.Xml.Serialization;


using Ptl.Device.Communication.Command;
using Ptl.Device.Communication.Protocol.Unicast;
namespace BinaryBytes
{
    [Serializable]
	internal class BinaryByteProtocol : IUnicastProtocol<string>
	{
		
		public byte[] ToSendData()
		{
			return new byte[] { 0x01, 0x00, 0x00, 0x00, 0x08 };
		}

		//binary
		 public string FromReceivedData(byte[] data)
		{
			string result = string.Empty;
			if (data != null && data.Length >= 0x03)
			{
				// A reply byte of 0x05 gives "00000101"; a null reply or one shorter than three
				// bytes gives an empty string.
				result = Convert.ToString(data[0x02], 2).PadLeft(0x08, '0');
			}
			return result;
		}
	}
}
