/*
 * Holds one output port's state as plain settable values: on or off, plus the period and ratio of
 * its on/off pattern, with no validation or conversion.
 */
using System;
using Ptl.Device.Properties;

namespace Ptl.Device.Communication.Command
{
	/// <summary>
	/// 输出端口状态
	/// </summary>
	[Serializable]
	public class OutputPortStatus
	{
		#region ON
		/// <summary>
		/// Starts as false, so a new status describes the port as off.
		/// </summary>
		private bool on;
		/// <summary>
		/// 1为灯亮，0为灯灭
		/// </summary>
		public bool ON
		{
			get { return on; }
			set
			{
				on = value;
			}
		}
		#endregion
		
		#region OnOffPeriod
		private LightOnOffPeriod onOffPeriod;
		/// <summary>
		/// 状态
		/// </summary>
		public LightOnOffPeriod OnOffPeriod
		{
			get { return onOffPeriod; }
			set
			{
				onOffPeriod = value;
			}
		}
		#endregion
		
		#region OnOffRatio
		private LightOnOffRatio onOffRatio;
		/// <summary>
		/// 频率
		/// </summary>
		public LightOnOffRatio OnOffRatio
		{
			get { return onOffRatio; }
			set
			{
				onOffRatio = value;
			}
		}
		#endregion
	}
}
