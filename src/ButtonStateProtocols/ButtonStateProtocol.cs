using System;
using System.Xml.Serialization;


using Ptl.Device.Communication.Protocol.Unicast;
using ButtonStateModels;
namespace ButtonStateProtocols
{
    [Serializable]
	internal class ButtonStateProtocol : IUnicastProtocol<ButtonState>
	{
		public byte[] ToSendData()
		{
			return new byte[] { 0x03, 0x00, 0x03, 0x00, 0x03 };
		}

		 public ButtonState FromReceivedData(byte[] data)
		{
			var result = new ButtonState();
			// Only two-byte frames are read; any other length returns an object with no flags set.
			if (data != null && data.Length == 0x02)
			{
				// 0x01 is an OK press and 0x10 an Fn press; both also mark a press. Other values set
				// nothing.
				if (data[1] == 0x01)
				{
					result.SetPressed(true);
					result.SetOkPressed(true);
				}
				else if (data[1] == 0x10)
				{
					result.SetPressed(true);
					result.SetFnPressed(true);
				}
                
			}
			return result;
		}
	}
}
