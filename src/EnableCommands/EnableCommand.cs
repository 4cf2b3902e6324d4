/*
 * Sends one fixed five-byte command, 03 00 00 00 01, with no settable fields and no reply parsing.
 */
using System;
using System.Xml.Serialization;


using Ptl.Device.Communication.Command;
using Ptl.Device.Communication.Protocol.Unicast;
namespace EnableCommands
{
    [Serializable]
	internal class EnableCommand : IUnicastProtocol
	{
		public byte[] ToSendData()
		{
			return new byte[] { 0x03, 0x00, 0x00, 0x00, 0x01 };
		}
	}
}
