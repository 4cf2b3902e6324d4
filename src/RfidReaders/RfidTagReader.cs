/*
 * Reads RFID tag data. ToSendData encodes a start position and a tag count. FromReceivedData
 * splits the reply payload into equal per-tag blocks, renders each as hex or ASCII according to
 * TagType, and also stores the payload bytes in RawData.
 */
using System;
using System.Xml.Serialization;


using Ptl.Device.Communication.Command;
using Ptl.Device.Communication.Protocol.Unicast;
using ResponseModels;
namespace RfidReaders
{
    using System.Diagnostics;using System;
    using Ptl.Device;
    using Ptl.Device.Communication;
    using Ptl.Device.Communication.Command;
    using Ptl.Device.Communication.Protocol;
    using Ptl.Device.Communication.Protocol.Unicast;
    using StringTable;
	class RfidTagReader : IUnicastProtocol<ProtocolResponse>
	{
		private byte startPosition = 1;
		
        public byte StartPosition
        {
            get { return startPosition; }
            set
            {
                // Only 1..32 is accepted; any other value leaves the previous position in place.
                if ((value > 0) && (value < 33))
                {
                    startPosition = value;
                }
            }
        }

		private byte count = 1;
        public byte Count
        {
            get { return count; }
            set
            {
                // Count is checked against the start position at the moment it is set, so set
                // StartPosition first: with start 30, counts up to 3 pass. Changing the start
                // later does not recheck Count.
                if (((startPosition + value > 0) && (startPosition + value < 34)))
                {
	                count = value;
                }
            }
        }

		private PtlRfidType tagType;
        public PtlRfidType TagType
        {
            get { return tagType; }
            set { tagType = value; }
        }

		
		public ProtocolResponse FromReceivedData(byte[] data)
		{
			ProtocolResponse result = new ProtocolResponse();
			if (data != null)
			{
				// Byte 1 is the payload length shared among Count tags. For example, 16 with Count
				// 2 gives 8-byte blocks at offsets 2 and 10; integer division drops any leftover
				// bytes.
				int cnt = data[1] / Count;
				byte[] each = new byte[cnt];
				    
				// Blocks start at index 2 and step by the per-tag size; a partial block at the end is
				// left out.
				for (int i = 2; cnt > 0 && i + cnt <= data.Length; i +=cnt)
				{
					Array.Copy(data, i, each, 0, cnt);	
					  
					string idString = String.Empty;
					// Tag types other than T1 and T2 add an empty string for each block.
					if (TagType == PtlRfidType.T1)   //HEX
					{
						idString = ConvertToHex(each);
					}
					else if(TagType == PtlRfidType.T2)
					{
						//display ascii char
						idString = System.Text.Encoding.ASCII.GetString(each);
						// replace empty chars
						idString = idString.Replace('\0', '*');
					}      
					result.Strings.Add(idString);
				}

			 
				// Copies every byte after the first two, whatever length byte 1 states.
				byte[] rfidSigns = new byte[data.Length - 2];
                Array.Copy(data, 2, rfidSigns, 0, rfidSigns.Length);
                result.RawData = rfidSigns;
			}
			return result;
		}

		 public byte[] ToSendData()
		{
			return new byte[] { 0x03, StartPosition, Count, 0x00, 0x0B };
		}

		/// <summary>
		/// Appends the string form of each byte, using a format string taken from the string table.
		/// </summary>
		private string ConvertToHex(byte[] data)
		{
			string result = string.Empty;
			foreach(byte value in data)
			{
               result += value.ToString(StringLookup.VKEB1Js655(6644));
			}	 
			return result;
		}

        public RfidTagReader()
        {
        }
    }
}
