using System;
using Execution;

#region Commands
namespace Commands
{
	/// <summary>
	/// 命令基类
	/// </summary>
	[Serializable]
	internal abstract class PtlCommand
	{
		#region Execute
		/// <summary>
		/// 在设备上执行
		/// </summary>
		/// <param name="device"></param>
		/// <param name="client"></param>
		/// <returns></returns>
		internal virtual ExecutionResult Execute(Ptl.Device.PtlDevice device, Ptl.Device.Communication.ICommunicationClient client)
		{
			// A command that only works on ports, or has no protocol at all, does nothing here.
			ExecutionResult result = new ExecutionResult();
			result.SetStatistics(new Ptl.Device.CommunicationStatistics());
			result.SetSuccess(true);
			return result;
		}

		/// <summary>
		/// 在端口所属设备上执行
		/// </summary>
		/// <param name="port"></param>
		/// <param name="client"></param>
		/// <returns></returns>
		internal virtual ExecutionResult Execute(Ptl.Device.IOPort port, Ptl.Device.Communication.ICommunicationClient client)
		{
			if(port == null) {
				throw new ArgumentNullException("port");
			}
			if(client == null) {
				// The message text is passed as the parameter name argument.
				throw new ArgumentNullException("通讯客户端不应该是无效值，这通常是一个编程错误。");
			}
			// Ports carry no protocol of their own; the command runs against the owning device.
			return Execute(port.Owner, client);
		}
		#endregion
	}
}
#endregion
