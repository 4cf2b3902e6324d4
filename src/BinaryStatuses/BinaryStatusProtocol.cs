/*
 * Sends a fixed request starting with 0x02 and renders reply byte 2 as an eight-digit binary
 * string.
 */
using System;
using System.Xml.Serialization;


using Ptl.Device.Communication.Command;
using Ptl.Device.Communication.Protocol.Unicast;

namespace BinaryStatuses
{
    [Serializable]
	internal class BinaryStatusProtocol : IUnicastProtocol<string>
	{


		public byte[] ToSendData()
		{
			return new byte[] {0x02,0x00,0x00,0x00,0x08};
		}//binary
		 public string FromReceivedData(byte[] data)
		{
			string result = string.Empty;
			// A null reply or one under three bytes returns string.Empty; PadLeft keeps leading
			// zeros, so 0x01 becomes "00000001".
			if (data != null && data.Length >= 0x03)
			{
				result = Convert.ToString(data[0x02], 2).PadLeft(0x08, '0');
			}
			return result;
		}
	}
}
