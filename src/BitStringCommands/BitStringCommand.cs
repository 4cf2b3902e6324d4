/*
 * Builds a command from a fixed seven-byte header followed by four bytes parsed from a
 * 32-character binary string; ParseResponse hands the reply back unchanged.
 */
using System;
using System.Collections.Generic;

using Ptl.Device.Communication.Protocol.Unicast;
namespace BitStringCommands
{
    internal class BitStringCommand : IUnicastProtocol
	{
		private string bitString;
		public string BitString
		{
			get { return this.bitString; }
			set { this.bitString = value; }
		}

		public object ParseResponse(byte[] data)
		{
			return data;
		}

		public byte[] ToSendData()
		{
			List<byte> toSendData = new List<byte> { 0x10, 0x00, 0x00, 0x00, 0x30, 0x00, 0x03 };
			for (int start = 0; start < 32; start += 8)
			{
				// Each eight-character slice is read in base 2, so "11110000" becomes 0xF0;
				// BitString must be non-null with at least 32 characters of 0 and 1, or Substring
				// or ToByte throws.
				toSendData.Add(Convert.ToByte(this.BitString.Substring(start, 8), 2));
			}
			return toSendData.ToArray();
		}
	}
}
