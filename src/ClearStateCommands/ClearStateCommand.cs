/*
 * Sends one fixed five-byte write command with sub-byte 0x10; it has no parameters and no reply
 * parsing.
 */
using System;
using System.Xml.Serialization;


using Ptl.Device.Communication.Command;
using Ptl.Device.Communication.Protocol.Unicast;
namespace ClearStateCommands
{
    [Serializable]
	internal class ClearStateCommand : IUnicastProtocol
	{
		public byte[] ToSendData()
		{
			return new byte[] { 0x06, 0x00, 0x10, 0x00, 0x00 };
		}
	}
}
