/*
 * Sends a five-byte write command whose last byte carries Value, after the fixed bytes 0x06, 0x00,
 * 0x04 and 0x00.
 */
using System;
using System.Xml.Serialization;


using Ptl.Device.Communication.Command;
using Ptl.Device.Communication.Protocol.Unicast;
namespace ByteSettingCommands
{
    [Serializable]
	class ByteSettingCommand : IUnicastProtocol
	{
		private byte value;
        public byte Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

		 public byte[] ToSendData()
		{
			// Value is 0 until it is set.
			return new byte[] { 0x06, 0x00, 0x04, 0x00, this.Value };
		}
	}
}
