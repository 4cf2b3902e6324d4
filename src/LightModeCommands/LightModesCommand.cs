/*
 * Builds a command carrying one mode byte per light: a seven-byte header followed by LightsCount
 * bytes, each taken from the LightModes entry at the same position.
 */
using System;
using System.Xml.Serialization;
using System.Collections.ObjectModel;


using Ptl.Device;
using Ptl.Device.Communication.Command;
using Ptl.Device.Communication.Protocol.Unicast;
namespace LightModeCommands
{
    [Serializable]
	internal class LightModesCommand : IUnicastProtocol
	{
		private readonly Collection<LightMode> lightModes = new Collection<LightMode>();
		public Collection<LightMode> LightModes
        {
            get { return this.lightModes; }
        }

		private int lightsCount = 0x0064;
		public int LightsCount
        {
            get { return this.lightsCount ; }
            set {
				// Values outside 0..PtlTera.MaxLightsCount are clamped rather than rejected; the
				// default is 100 (0x64).
				if (value < 0)
				{
					value = 0x00;
				}
				if(value > PtlTera.MaxLightsCount)
				{
					value = PtlTera.MaxLightsCount;
				}					
				lightsCount  = value;  
			 }
        }


         public byte[] ToSendData()
		{
			byte[] toSendData = new byte[7 + this.LightsCount];
			toSendData[0] = 0x10;//SubMode = 16
			toSendData[1] = 0x00;//SubCmd temp0
			toSendData[2] = 0x00;//DeviceBegin temp0
			toSendData[3] = 0x00;//DeviceNum temp0
			toSendData[4] = 0x20;//cmd = 0x20
			// The length byte counts the 0x03 marker plus the lights, so 100 lights give 101
			// (0x65).
			toSendData[5] = (byte)(1 + this.LightsCount) ;
			toSendData[6] = 0x03;

			// LightModes must hold at least LightsCount entries or the indexer throws; the count
			// is not tied to the collection's size.
			for (int i = 0; i < this.LightsCount && i < PtlTera.MaxLightsCount; i++)
			{
				toSendData[7+ i] = this.LightModes[i].ToByte();
			}
			
			return toSendData;
		}
	}
}
