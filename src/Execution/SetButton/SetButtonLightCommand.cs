/*
 * Writes a light mode for one AndonKit button by copying the stored button number and LightMode
 * into an AndonKitProtocol and sending it to the device's address. The settings come from the
 * constructor and can be replaced through the setters before each Execute. The client's reply is
 * discarded. On success, timing is added to the returned and the device's statistics, an
 * execute-protocol event is raised and InError is cleared. Exceptions inside the exchange go to
 * result.Error; all except connect failures are also counted as failed samples and raised as
 * device errors.
 */
using System;
using AndonKitProtocols;
using Ptl.Device;
using Ptl.Device.Communication.Command;
using Ptl.Device.Communication.Protocol.Unicast;
using Commands;

#region Execution.SetButton
namespace Execution.SetButton
{
	/// <summary>
	/// 写入按键闪烁模式协议
	/// </summary>
	[Serializable]
	internal class SetButtonLightCommand : PtlCommand
	{
		#region Button
		private AndonKitButtonNumber buttonNumber = AndonKitButtonNumber.One;
		/// <summary>
		/// 按键编号
		/// </summary>
		public AndonKitButtonNumber GetButton()
		{
			return this.buttonNumber;
		}
		/// <summary>
		/// 设置按键编号
		/// </summary>
		public void SetButton(AndonKitButtonNumber buttonNumber)
		{
			this.buttonNumber = buttonNumber;
		}
		#endregion
		#region LightMode
		/// <summary>
		/// SetLightMode turns null into LightMode.Default, so this field never holds null; it then
		/// holds the shared Default instance itself, not a clone.
		/// </summary>
		private LightMode mode = LightMode.Default;
		/// <summary>
		/// 按键灯光模式
		/// </summary>
		public LightMode GetLightMode()
		{
			return this.mode;
		}
		/// <summary>
		/// 设置按键灯光模式
		/// </summary>
		public void SetLightMode(LightMode mode)
		{
			if(mode == null) {
				mode = LightMode.Default;
			}
			this.mode = mode;
		}
		#endregion
		#region Constructor
		/// <summary>
		/// 构造
		/// </summary>
		public SetButtonLightCommand(AndonKitButtonNumber buttonNumber, LightMode mode)
		{
			// The constructor goes through the setters, so a null mode passed here is also
			// replaced by LightMode.Default.
			this.SetButton(buttonNumber);
			this.SetLightMode(mode);
		}
		#endregion
		#region Execute
		/// <summary>
		/// 写入
		/// </summary>
		/// <param name="device"></param>
		/// <param name="client"></param>
		internal override ExecutionResult Execute(PtlDevice device, Ptl.Device.Communication.ICommunicationClient client)
		{
			if(device == null) {
				throw new ArgumentNullException("device");
			}
			if(client == null) {
				throw new ArgumentNullException("通讯客户端不应该是无效值，这通常是一个编程错误。");
			}
			var result = new ExecutionResult();
			var andonKit = (AndonKit)device;
			var statistics = new Ptl.Device.CommunicationStatistics();
			var beginTime = DateTime.Now;
			var endTime = DateTime.Now;
			var stopwatch = System.Diagnostics.Stopwatch.StartNew();
			try {
				beginTime = DateTime.Now;
				stopwatch.Reset();
				stopwatch.Start();
				var protocol = new AndonKitProtocol();
				protocol.ButtonNumber = this.GetButton();
				// The protocol receives the stored LightMode reference, not a copy made with
				// Clone.
				protocol.LightMode = this.GetLightMode();
				client.Execute<byte[]>(andonKit.Address, protocol);
				endTime = DateTime.Now;
				stopwatch.Stop();
				var elapsed = stopwatch.Elapsed;
				statistics.Add(true, elapsed);
				andonKit.CommunicationStatistics.Add(true, elapsed);
				andonKit.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client, protocol, beginTime, endTime));
				result.SetSuccess(true);
				device.InError = false;
			} catch(Exception ex) {
				endTime = DateTime.Now;
				stopwatch.Stop();
				// A connect failure is kept only in result.Error, with no failed sample and no
				// error event.
				if (!(ex is Ptl.Device.Communication.CommunicationClientConnectException)) {
					var elapsed = stopwatch.Elapsed;
					statistics.Add(false, elapsed);
					andonKit.CommunicationStatistics.Add(false, elapsed);
					andonKit.RaiseError(new PtlDeviceErrorEventArgs(client, ex));
				}
				result.Error = ex;
			}
			result.SetStatistics(statistics);
			return result;
		}
		#endregion
	}
}
#endregion
