/*
 * Requests a block read with a fixed command and splits the reply into five consecutive eight-byte
 * fields. ConvertToHex turns each field into text, and the five strings are added in order to
 * ProtocolResponse.Strings. A null or short reply leaves the list empty, and this class does not
 * set RawData.
 */
using System;
using System.Xml.Serialization;
using ResponseModels;

using Ptl.Device.Communication.Command;
using Ptl.Device.Communication.Protocol.Unicast;
namespace FiveBlockReads
{
    using System.Diagnostics;using System;
    using Ptl.Device;
    using Ptl.Device.Communication;
    using Ptl.Device.Communication.Command;
    using Ptl.Device.Communication.Protocol;
    using Ptl.Device.Communication.Protocol.Unicast;
    using StringTable;
	[Serializable]
	internal class FiveBlockReadProtocol : IUnicastProtocol<ProtocolResponse>
	{
		 public ProtocolResponse FromReceivedData(byte[] data)
		{
			var result = new ProtocolResponse();

			// 0x2A is 42 bytes: a two-byte prefix plus five eight-byte fields.
			if (data != null && data.Length >= 0x2A)
			{
			    byte[] idBytes1 = new byte[8];
                byte[] idBytes2 = new byte[8];
                byte[] idBytes3 = new byte[8];
                byte[] idBytes4 = new byte[8];
                byte[] idBytes5 = new byte[8];

                // The fields start at offsets 2, 10, 18, 26 and 34, so the last one ends at index
                // 41, inside the 42-byte minimum.
                int index = 2;
                Array.Copy(data, index, idBytes1, 0x00, idBytes1.Length);
                index += idBytes1.Length;

                Array.Copy(data, index, idBytes2, 0x00, idBytes2.Length);
                index += idBytes2.Length;

                Array.Copy(data, index, idBytes3, 0x00, idBytes3.Length);
                index += idBytes3.Length;

                Array.Copy(data, index, idBytes4, 0x00, idBytes4.Length);
                index += idBytes4.Length;

                Array.Copy(data, index, idBytes5, 0x00, idBytes5.Length);

			    string idString1 = this.ConvertToHex(idBytes1);
			    result.Strings.Add(idString1);

                string idString2 = this.ConvertToHex(idBytes2);
                result.Strings.Add(idString2);

                string idString3 = this.ConvertToHex(idBytes3);
                result.Strings.Add(idString3);

                string idString4 = this.ConvertToHex(idBytes4);
                result.Strings.Add(idString4);

                string idString5 = this.ConvertToHex(idBytes5);
                result.Strings.Add(idString5);
			}
			return result;
		}

		/// <summary>
		/// Appends the string form of each byte, using a format string taken from the string table;
		/// the output length depends on that format.
		/// </summary>
		private string ConvertToHex(byte[] data)
		{
			string result = string.Empty;
			foreach(var value in data)
			{
                result += value.ToString(StringLookup.VKEB1Js655(6644));
			}	 
			return result;
		}

		 public byte[] ToSendData()
		{ 
			return new byte[] {0x03,0x00,0x00,0x00,0x0A};
		
		}
	}
}
