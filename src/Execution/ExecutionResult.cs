/*
 * Carries the outcome of one command execution: whether it succeeded, the exception caught if any,
 * and the communication statistics for that call.
 */
using System;
using System.Xml.Serialization;

#region Execution
namespace Execution
{
	/// <summary>
	/// 执行结果
	/// </summary>
	[Serializable]
	internal class ExecutionResult
	{
		#region Error
		/// <summary>
		/// The property below is excluded from XML and SOAP serialization, so a result serialized
		/// that way carries no exception.
		/// </summary>
		private Exception error;
		/// <summary>
		/// 异常
		/// </summary>
		[XmlIgnore]
		[SoapIgnore]
		public Exception Error
		{
			get { return this.error; }
			set { this.error = value; }
		}
		#endregion
		#region Statistics
		private Ptl.Device.CommunicationStatistics statistics;
		/// <summary>
		/// 通讯统计
		/// </summary>
		public Ptl.Device.CommunicationStatistics GetStatistics()
		{
			return this.statistics;
		}
		/// <summary>
		/// 设置通讯统计
		/// </summary>
		public void SetStatistics(Ptl.Device.CommunicationStatistics statistics)
		{
			this.statistics = statistics;
		}
		#endregion
		#region Success
		/// <summary>
		/// Starts as false, so a result counts as failed unless SetSuccess(true) is called.
		/// </summary>
		private bool success;
		/// <summary>
		/// 是否成功
		/// </summary>
		public bool GetSuccess()
		{
			return this.success;
		}
		/// <summary>
		/// 设置是否成功
		/// </summary>
		public void SetSuccess(bool success)
		{
			this.success = success;
		}
		#endregion
	}
}
#endregion
