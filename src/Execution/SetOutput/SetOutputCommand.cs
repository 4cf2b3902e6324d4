/*
 * Switches one AndonKit relay output on or off with a blink period and ratio. It copies the four
 * stored settings into a LightProtocol and sends it to the device's address. The constructor sets
 * all four, and the setters can change them before each Execute. The client's reply is discarded.
 * On success, timing goes to the returned and the device's statistics, an execute-protocol event
 * is raised and InError is cleared. Exceptions inside the exchange go to result.Error, and all
 * except connect failures are also counted and raised as device errors.
 */
using System;
using LightProtocols;
using Ptl.Device;
using Ptl.Device.Communication.Command;
using Ptl.Device.Communication.Protocol.Unicast;
using Commands;

#region Execution.SetOutput
namespace Execution.SetOutput
{
	/// <summary>
	/// 写入继电器开关按钮协议
	/// </summary>
	[Serializable]
	internal class SetOutputCommand : PtlCommand
	{
		#region Output
		/// <summary>
		/// The DO1 default is always overwritten, because the only constructor calls SetOutput.
		/// </summary>
		private AndonKitOutput relayNumber = AndonKitOutput.DO1;
		/// <summary>
		/// 继电器编号
		/// </summary>
		public AndonKitOutput GetOutput()
		{
			return this.relayNumber;
		}
		/// <summary>
		/// 设置继电器编号
		/// </summary>
		public void SetOutput(AndonKitOutput relayNumber)
		{
			this.relayNumber = relayNumber;
		}
		#endregion
		#region On
		/// <summary>
		/// Passed to the protocol as IsOn; false sends the off state.
		/// </summary>
		private bool turnOn;
		/// <summary>
		/// 接通或断开
		/// </summary>
		public bool GetOn()
		{
			return this.turnOn;
		}
		/// <summary>
		/// 设置接通或断开
		/// </summary>
		public void SetOn(bool turnOn)
		{
			this.turnOn = turnOn;
		}
		#endregion
		#region OnOffPeriod
		/// <summary>
		/// Period and ratio are stored without checks, so any enum value, including undefined ones,
		/// reaches the protocol as given.
		/// </summary>
		private LightOnOffPeriod onOffPeriod;
		/// <summary>
		/// 变化状态
		/// </summary>
		public LightOnOffPeriod GetOnOffPeriod()
		{
			return this.onOffPeriod;
		}
		/// <summary>
		/// 设置变化状态
		/// </summary>
		public void SetOnOffPeriod(LightOnOffPeriod onOffPeriod)
		{
			this.onOffPeriod = onOffPeriod;
		}
		#endregion
		#region OnOffRatio
		private LightOnOffRatio onOffRatio;
		/// <summary>
		/// 变化频率
		/// </summary>
		public LightOnOffRatio GetOnOffRatio()
		{
			return this.onOffRatio;
		}
		/// <summary>
		/// 设置变化频率
		/// </summary>
		public void SetOnOffRatio(LightOnOffRatio onOffRatio)
		{
			this.onOffRatio = onOffRatio;
		}
		#endregion
		#region Constructor
		/// <summary>
		/// 构造
		/// </summary>
		public SetOutputCommand(AndonKitOutput relayNumber, Boolean turnOn, LightOnOffPeriod onOffPeriod, LightOnOffRatio onOffRatio)
		{
			this.SetOutput(relayNumber);
			this.SetOn(turnOn);
			this.SetOnOffPeriod(onOffPeriod);
			this.SetOnOffRatio(onOffRatio);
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
			// The cast runs before the try block, so a device of another type throws here and does
			// not produce a result.
			var andonKit = (AndonKit)device;
			var statistics = new Ptl.Device.CommunicationStatistics();
			var beginTime = DateTime.Now;
			var endTime = DateTime.Now;
			var stopwatch = System.Diagnostics.Stopwatch.StartNew();
			try {
				beginTime = DateTime.Now;
				// Restarting here keeps the setup above out of the elapsed time recorded below.
				stopwatch.Reset();
				stopwatch.Start();
				var protocol = new LightProtocol();
				protocol.Output = this.GetOutput();
				protocol.IsOn = this.GetOn();
				protocol.Period = this.GetOnOffPeriod();
				protocol.Ratio = this.GetOnOffRatio();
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
				// Connect failures skip the failed-sample count and the error event but are still
				// returned in result.Error.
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
