/*
 * Sends a mode-setting command whose last byte is Mode, which defaults to 5.
 */
using Ptl.Device.Communication.Protocol.Unicast;
namespace ModeSettings
{
    internal class ModeSetProtocol : IUnicastProtocol
	{
		private byte mode = 5;
		public byte Mode
		{
			get { return this.mode; }
			set
			{
				// Values of 6 or more are ignored without error and the previous mode is kept.
				if (value < 6)
				{
					this.mode = value;
				}
			}
		}

		public byte[] ToSendData()
		{
			return new byte[] { 0x06, 0x00, 0xB1, 0x00, this.Mode };
		}
	}
}
