/*
 * Reads an AndonKit's port bitmap through the given client and raises a button-pressed event for
 * each of the first five positions that equals 1. Timing goes into both the returned result's
 * statistics and the device's own running statistics. When any position equals 1, the bitmap's
 * flags are also passed to QueueHeartbeat. Exceptions inside the exchange are stored in the result
 * rather than rethrown, and connect failures are neither counted nor raised as device errors.
 */
using System;
using System.Linq;
using PortBitmapUnicastProtocols;
using PortBitmaps;
using Ptl.Device;
using Ptl.Device.Communication.Protocol.Unicast;
using Commands;

#region Execution.ButtonRead
namespace Execution.ButtonRead
{
	/// <summary>
	/// 读取按键状态协议
	/// </summary>
	[Serializable]
	internal class ButtonReadCommand : PtlCommand
	{
		#region Execute
		/// <summary>
		/// 读取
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
			// The cast is outside the try block, so a device that is not an AndonKit throws here
			// instead of ending up in result.Error.
			var andonKit = (AndonKit)device;
			var statistics = new Ptl.Device.CommunicationStatistics();
			var beginTime = DateTime.Now;
			var endTime = DateTime.Now;
			var stopwatch = System.Diagnostics.Stopwatch.StartNew();
			try {
				beginTime = DateTime.Now;
				// The stopwatch restarts here so the recorded sample covers only the protocol
				// exchange, not the setup above.
				stopwatch.Reset();
				stopwatch.Start();
				var protocol = new PortBitmapUnicastProtocol();
				var bitmap = client.Execute<PortBitmap>(andonKit.Address, protocol);
				endTime = DateTime.Now;
				stopwatch.Stop();
				var elapsed = stopwatch.Elapsed;
				statistics.Add(true, elapsed);
				andonKit.CommunicationStatistics.Add(true, elapsed);
				andonKit.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client, protocol, beginTime, endTime));
				if (bitmap.Positions.Contains(1)) {
					andonKit.QueueHeartbeat(bitmap.Flags);
				}
				// Positions are read by zero-based index but buttons are numbered from 1; for
				// example, Positions[2] == 1 raises a press for button 3. A bitmap with fewer than
				// five positions throws here and lands in the catch block.
				for (int i = 1; i <= 5; i++) {
					if (bitmap.Positions[i - 1] == 1) {
						var buttonEventArgs = new ButtonPressedEventArgs((byte)i);
						andonKit.OnButtonPressed(buttonEventArgs);
					}
				}
				result.SetSuccess(true);
				device.InError = false;
			} catch(Exception ex) {
				endTime = DateTime.Now;
				stopwatch.Stop();
				// A connect failure still sets result.Error but adds no failed sample and raises
				// no error event.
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
