/*
 * Sends one fixed seven-byte command starting with 0x10, with no fields to set and no reply
 * parsing.
 */
using System;
using System.Xml.Serialization;


using Ptl.Device.Communication.Command;
using Ptl.Device.Communication.Protocol.Unicast;
namespace FixedSequenceCommands
{
    [Serializable]
	internal class FixedSequenceCommand : IUnicastProtocol
	{
		public byte[] ToSendData()
		{
			return new byte[] { 0x10, 0x00, 0x00, 0x00, 0x00, 0x0A, 0x00 };
		}
	}
}
