/*
 * Asks for the status of one input channel and reads reply byte 5 as an InputPortStatus value.
 */
using System;
using System.Xml.Serialization;


using Ptl.Device.Communication.Command;
using Ptl.Device.Communication.Protocol.Unicast;
namespace InputPortStatusQueries
{
    [Serializable]
	class InputPortStatusQuery : IUnicastProtocol<InputPortStatus?>
	{
		
		private byte channel;
		public byte Channel
		{
			get {return this.channel; }
			set {this.channel = value;}
		}

		public byte[] ToSendData()
		{
			return new byte[] { 0x03, 0x00, 0x04, 0x00, this.Channel };
		}

		public InputPortStatus? FromReceivedData(byte[] data)
		{
			// A null reply throws ArgumentNullException, and a reply of five bytes or fewer
			// returns null.
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			if (data.Length > 0x05)
			{
				// The cast does not check that the byte matches a defined enum member.
				return (InputPortStatus?)data[5];
			}
			return null;
		}
	}
}
