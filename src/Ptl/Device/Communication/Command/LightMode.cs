/*
 * Packs a light's color, on/off period and on/off ratio into one byte and unpacks them again.
 * FromByte masks the byte into three fields: color in the top three bits, period in bits 3 and 4,
 * ratio in the low three. ToByte ORs them back together. The masks cover all eight bits, so
 * FromByte(b).ToByte() returns b.
 */
using System;
using Ptl.Device.Properties;

#region Ptl.Device.Communication.Command
namespace Ptl.Device.Communication.Command
{
	/// <summary>
	/// 光线模式
	/// </summary>
	[Serializable]
	public class LightMode
	{
		/// <summary>
		/// Default is one shared instance with every field at zero; Clone gives an independent copy
		/// that can be edited without changing it.
		/// </summary>
		private readonly static LightMode defaultMode = new LightMode();
		/// <summary>
		/// 默认光模式
		/// </summary>
		public static LightMode Default
		{
			get { return defaultMode; }
		}
		
		#region FromByte
		/// <summary>
		/// 从字节数据得到光模式
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static LightMode FromByte(byte data)
		{
			var mode = new LightMode();
			// The masked bits are not shifted, so each enum keeps its bit position; 0xAB gives
			// color 0xA0, period 0x08 and ratio 0x03.
			mode.Color = (LightColor)(byte)(data & 0xE0);
			mode.Period = (LightOnOffPeriod)(byte)(data & 0x18);
			mode.Ratio = (LightOnOffRatio)(byte)(data & 0x07);
			return mode;
		}
		#endregion
		#region Color
		private LightColor color;
		/// <summary>
		/// 颜色
		/// </summary>
		public LightColor Color
		{
			get { return color; }
			set
			{
				color = value;
			}
		}
		#endregion
		
		#region Period
		private LightOnOffPeriod onOffPeriod;
		/// <summary>
		/// 变化周期
		/// </summary>
		public LightOnOffPeriod Period
		{
			get { return onOffPeriod; }
			set
			{
				onOffPeriod = value;
			}
		}
		#endregion
		
		#region Ratio
		private LightOnOffRatio onOffRatio;
		/// <summary>
		/// 变化指数
		/// </summary>
		public LightOnOffRatio Ratio
		{
			get { return onOffRatio; }
			set
			{
				onOffRatio = value;
			}
		}
		#endregion
		
		#region ToByte
		/// <summary>
		/// 转换为字节数据
		/// </summary>
		/// <returns></returns>
		public byte ToByte()
		{
			// Values set through the properties are ORed without masking, so a value outside its
			// own field's bits would overlap another field.
			return (byte)((byte)color | (byte)onOffPeriod | (byte)onOffRatio);
		}
		#endregion
		
		#region Clone
		/// <summary>
		/// 克隆一个光模式
		/// </summary>
		/// <returns></returns>
		public LightMode Clone()
		{
			var mode = new LightMode();
			mode.Color = this.Color;
			mode.Period = this.Period;
			mode.Ratio = this.Ratio;
			return mode;
		}
		#endregion
	}
}
#endregion
