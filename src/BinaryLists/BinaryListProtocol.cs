/*
 * Sends a fixed request and turns every second reply byte, from index 3 onward, into a list of
 * eight-character binary strings.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;


using Ptl.Device.Communication.Command;
using Ptl.Device.Communication.Protocol.Unicast;
namespace BinaryLists
{
    [Serializable]
	internal class BinaryListProtocol : IUnicastProtocol<List<string>>
	{

		public List<string> FromReceivedData(byte[] data)
		{
			List<string> result = new List<string>();

			// A null reply or one of 17 bytes or fewer yields an empty list; an 18-byte reply
			// reads bytes 3, 5, …, 17, giving eight strings.
			if (data != null && data.Length > 0x11)
			{
				for (int index = 0x03; index < data.Length; index+=0x02)
				{
					string binarystr = Convert.ToString(data[index], 2).PadLeft(8, '0');
					result.Add(binarystr);  
				}
			}
			return result;
		}
		 
		 public byte[] ToSendData()
		{
			return new byte[] { 0x03, 0x00, 0x00, 0x00, 0x08 };
		}
	}
}
