/*
 * Sends the stored byte to an AndonKit through a ByteOutputProtocol and reports the outcome as an
 * ExecutionResult. The value is set with SetValue before Execute and is 0 if never set. The
 * client's reply is discarded, so success only means the exchange finished without an exception.
 * Timing is recorded in both the returned statistics and the device's own, and InError is cleared
 * on success.
 */
using System;
using ByteOutputProtocols;
using Ptl.Device;
using Ptl.Device.Communication.Protocol.Unicast;
using Commands;

#region Execution.ByteValue
namespace Execution.ByteValue
{
	/// <summary>
	/// 字节值命令
	/// </summary>
	[Serializable]
	internal class ByteValueCommand : PtlCommand
	{
		#region Value
		/// <summary>
		/// Execute reads this at send time, so calling SetValue between runs changes what the next
		/// run sends.
		/// </summary>
		private Byte value;
		/// <summary>
		/// 值
		/// </summary>
		public Byte GetValue()
		{
			return this.value;
		}
		/// <summary>
		/// 设置值
		/// </summary>
		public void SetValue(Byte value)
		{
			this.value = value;
		}
		#endregion
		#region Execute
		/// <summary>
		/// 执行
		/// </summary>
		/// <param name="device"></param>
		/// <param name="client"></param>
		/// <returns></returns>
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
				var protocol = new ByteOutputProtocol(GetValue());
				client.Execute<byte[]>(andonKit.Address, protocol);
				endTime = DateTime.Now;
				stopwatch.Stop();
				var elapsed = stopwatch.Elapsed;
				statistics.Add(true, elapsed);
				andonKit.CommunicationStatistics.Add(true, elapsed);
				andonKit.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client, protocol, beginTime, endTime));
				result.SetSuccess(true);
				// InError is cleared only here on success; the catch path leaves it as it was.
				device.InError = false;
			} catch(Exception ex) {
				endTime = DateTime.Now;
				stopwatch.Stop();
				// Connect failures are reported only through result.Error: no failed sample is
				// counted and no error event fires.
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
