/*
 * Sends a seven-byte header followed by Text as ASCII bytes; ParseResponse returns the reply array
 * unchanged.
 */
using System.Collections.Generic;

using Ptl.Device.Communication.Protocol.Unicast;
using StringTable;
namespace TextPayloadCommands
{
    internal class TextPayloadCommand : IUnicastProtocol
	{
		private string text = StringLookup.VKEB1Js655(280);
		public string Text
		{
			get { return this.text; }
			set
			{
				// Null or empty values are ignored, one-character values reset Text to the default
				// from the string table, and values over 40 characters are cut to 40.
				if (string.IsNullOrEmpty(value))
				{
					return;
				}
				if (value.Length < 2)
				{
					this.text = StringLookup.VKEB1Js655(280);
				}
				else if (value.Length > 40)
				{
					this.text = value.Substring(0, 40);
				}
				else
				{
					this.text = value;
				}
			}
		}

		public object ParseResponse(byte[] data)
		{
			return data;
		}

		public byte[] ToSendData()
		{
			List<byte> toSendData = new List<byte> { 0x10, 0x00, 0x00, 0x00, 0x30, 0x00, 0x01 };
			if (!string.IsNullOrEmpty(this.Text))
			{
				// Encoding.ASCII turns characters outside ASCII into '?'.
				toSendData.AddRange(System.Text.Encoding.ASCII.GetBytes(this.Text));
			}
			return toSendData.ToArray();
		}
	}
}
