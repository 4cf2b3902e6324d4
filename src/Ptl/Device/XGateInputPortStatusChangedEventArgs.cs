using System;

namespace Ptl.Device
{
	/// <summary>
	/// 表示 XGate 输入端口状态改变事件的数据。
	/// </summary>
	[Serializable]
	public class XGateInputPortStatusChangedEventArgs : EventArgs
	{
		private byte _inputPort;
		private Communication.Command.InputPortStatus _status;

		/// <summary>
		/// 获取或设置输入端口号。
		/// </summary>
		/// <value>输入端口号。</value>
		public byte PortIndex
		{
			get
			{
				// Both properties have public setters, so handlers can change the values that
				// later handlers see.
				return this._inputPort;
			}
			set
			{
				this._inputPort = value;
			}
		}
		/// <summary>
		/// 获取或设置端口状态。
		/// </summary>
		/// <value>新的端口状态。</value>
		public Communication.Command.InputPortStatus Status
		{
			get
			{
				return this._status;
			}
			set
			{
				this._status = value;
			}
		}
	}
}
