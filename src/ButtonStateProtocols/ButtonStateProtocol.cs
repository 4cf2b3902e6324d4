using System;
using System.Xml.Serialization;


using Ptl.Device.Communication.Protocol.Unicast;
using ButtonStateModels;
namespace ButtonStateProtocols
{
    [Serializable]
	internal class ButtonStateProtocol : IUnicastProtocol<FlagSetProtocol>
	{
		public byte[] ToSendData()
		{
			return new byte[] { 0x03, 0x00, 0x03, 0x00, 0x03 };
		}

		 public FlagSetProtocol FromReceivedData(byte[] data)
		{
			var result = new FlagSetProtocol();
			// Only two-byte frames are read; any other length returns an object with no flags set.
			if (data != null && data.Length == 0x02)
			{
				// 0x01 and 0x10 set flag one plus a different second flag. Other values set
				// nothing.
				if (data[1] == 0x01)
				{
					result.SetFlagOne(true);
					result.SetFlagTwo(true);
				}
				else if (data[1] == 0x10)
				{
					result.SetFlagOne(true);
					result.SetFlagThree(true);
				}
                
			}
			return result;
		}
	}
}
