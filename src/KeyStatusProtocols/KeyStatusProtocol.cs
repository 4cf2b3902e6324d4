/*
 * Requests key status and decodes the reply into a KeyStatus, using the reply length to choose
 * between a scan-value layout and a short press-state layout.
 */
using System;

using Ptl.Device;
using Ptl.Device.Communication.Protocol.Unicast;
using KeyStatusModels;
namespace KeyStatusProtocols
{
    [Serializable]
	internal class KeyStatusProtocol : IUnicastProtocol<KeyStatus>
	{
		public byte[] ToSendData()
		{
			return new byte[] { 0x03, 0x00, 0x00, 0x00, 0x03 };
		}

		public KeyStatus FromReceivedData(byte[] data)
		{
			KeyStatus result = null;
			if (data != null && data.Length > 4)
			{
				// Byte 1 gives the payload length; if the array is shorter than 2 + length, the
				// result stays null.
				int length = data[1];
				if (data.Length >= 2 + length)
				{
					result = new KeyStatus();
					result.Raw = BitConverter.ToString(data);
					result.FnLongPressed = data[3] / 16 == 1;

					int valueCount = ByteHelper.getLow4(data[3]);
					// The count comes from ByteHelper.getLow4 of byte 3. For example, length 6
					// with count 2 gives (6-2)/2 = 2-byte values, read big-endian from index 4.
					// Sizes other than 2 or 4 add no values, and FnLongPressed is true when the
					// high nibble of byte 3 is 1.
					int valueSize = valueCount > 0 ? (length - 2) / valueCount : 0;
					int position = 4;
					if (valueSize == 2)
					{
						for (int n = 0; n < valueCount; n++)
						{
							int value = (data[position] << 8) | data[position + 1];
							position += 2;
							result.ScanValues.Add(value);
						}
					}
					else if (valueSize == 4)
					{
						for (int n = 0; n < valueCount; n++)
						{
							int value = (data[position] << 24) | (data[position + 1] << 16) | (data[position + 2] << 8) | data[position + 3];
							position += 4;
							result.ScanValues.Add(value);
						}
					}
				}
			}
			else if (data != null && data.Length > 3)
			{
				// Only a four-byte reply reaches this branch, and it sets only Pressed, which is
				// true when the high nibble of byte 3 is 2, as in 0x23.
				result = new KeyStatus();
				result.Pressed = data[3] / 16 == 2;
			}
			return result;
		}
	}
}
