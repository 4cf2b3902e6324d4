/*
 * Defines device classes for an electronic lock controller, an NFC reader and a micro console,
 * plus the event-argument and result types they use. Each public command method builds a command
 * object, calls RemoveHeartbeat and appends the command, under the GetSyncRoot lock, to the list
 * from GetDeferredCommands. The MTC switch command is the exception: it is inserted at the front
 * instead. ProcessCommands runs the base processing, then executes at most one command from the
 * head of that list and removes it only on success, so a failed command stays first and is tried
 * again on the next call. Subscribers are notified through internal Raise methods, which pass
 * handler exceptions to EventSubscriber.ReportUnhandled instead of throwing them.
 */
namespace Ptl.Device
{
	using System;
	using System.Collections.Generic;
	using System.Threading;
	using Ptl.Device.Communication;
	using Ptl.Device.Communication.Command;
	using AddressedCommand;
	using Commands;
	using Execution;
	using ReadLineCommands;
	using ReadListCommands;
	using ReadStringCommands;
	using SendCommands;
	using SetLightMode;
	using WriteLightModes;
	using ReadStatusCommands;

	/// <summary>
	/// <c>PtlEleLock</c> 类定义了电子锁类型设备<c>PtlDevice</c>。
	/// </summary>
	[Serializable]
	public class PtlEleLock : PtlDevice
	{
		#region EventField
		/// <summary>
		/// 当进行 <c>ReadStatus()</c> 操作并获取通讯服务器确认之后触发
		/// </summary>
		[NonSerialized]
		private EventHandler<EleLockEventArgs> m_OnReadStatus;
		/// <summary>
		/// 当进行 <c>ReadStatus1()</c> 操作并获取通讯服务器确认之后触发
		/// </summary>
		[NonSerialized]
		private EventHandler<EleLockEventArgs> m_OnReadStatus1;
		/// <summary>
		/// 当进行 <c>ReadButtonStatus()</c> 操作并获取通讯服务器确认之后触发
		/// </summary>
		[NonSerialized]
		private EventHandler<EleLockEventArgs> m_OnReadButtonStatus;
		/// <summary>
		/// 当进行 <c>ReadLampStatus()</c> 操作并获取通讯服务器确认之后触发
		/// </summary>
		[NonSerialized]
		private EventHandler<EleLockEventArgs> m_OnReadLampStatus;
		#endregion

		#region PublicField
		/// <summary>
		/// 设备逻辑层子类型
		/// </summary>
		public PtlEleLockType MinorType
		{
			// A plain stored value that defaults to P8. Nothing in this class reads it, so
			// changing it alters no command queued here.
			get { return m_MinorType; }
			set { m_MinorType = value; }
		}
		#endregion

		#region 类变量
		/// <summary>
		/// 设备逻辑层子类型
		/// </summary>
		private PtlEleLockType m_MinorType = PtlEleLockType.P8;
		#endregion

		#region 构造方法
		/// <summary>
		/// 初始化 PtlEleLock 类的新实例
		/// </summary>
		public PtlEleLock()
		{
			// 指定设备的主类型为电子锁控制器。
			MajorType = PtlDeviceType.PtlEleLock;
		}
		#endregion

		#region 公有方法
		/// <summary>
		/// 初始化设备，通常都是是在电量重启之后调用。
		/// </summary>
		public override void Initialize()
		{
			// 清除发送命令队列。
			ClearCommandQueue();

			// 清除并识通讯统计。
			ResetCommunicationStatistics();
		}

		/// <summary>
		/// 刷新设备
		/// </summary>
		public override void Refresh()
		{
		}

		/// <summary>
		/// 电子锁带灯开闩命令
		/// </summary>
		/// <param name="address">地址</param>
		public void Open(byte address)
		{
			// Every public command method follows these steps: build the command, call
			// RemoveHeartbeat, then append under the GetSyncRoot lock. The lock means the list is
			// never changed while ProcessCommands peeks at or removes its head. Appended commands
			// run in the order they were added, at most one per call of this class's
			// ProcessCommands.
			WriteAddressCommand task = new WriteAddressCommand();
			task.Address = address;
			RemoveHeartbeat();
			lock (GetSyncRoot())
			{
				GetDeferredCommands().Add(task);
			}
		}

		/// <summary>
		/// 打开指定连续开始位置和数量的开锁命令
		/// </summary>
		/// <param name="start">开始位置</param>
		/// <param name="number">打开数量</param>
		public void OpenList(byte start, byte number)
		{
			// The start position and count travel as the first and second value of one command.
			// Both are bytes, so each lies in 0 to 255, and the pair is passed on exactly as
			// given.
			SendBytePairCommand task = new SendBytePairCommand();
			task.FirstValue = start;
			task.SecondValue = number;
			RemoveHeartbeat();
			lock (GetSyncRoot())
			{
				GetDeferredCommands().Add(task);
			}
		}

		/// <summary>
		/// 电子锁取当前状态命令
		/// </summary>
		public void ReadStatus()
		{
			// Only the request is queued and the call returns at once. Nothing is read back here;
			// any reply reaches subscribers later through RaiseReadStatus.
			ReadLockLineCommand task = new ReadLockLineCommand();
			RemoveHeartbeat();
			lock (GetSyncRoot())
			{
				GetDeferredCommands().Add(task);
			}
		}

		/// <summary>
		/// 获取电子锁状态命令
		/// </summary>
		public void ReadStatus1()
		{
			// This queues a different command type from ReadStatus, ReadLockStatusCommand rather
			// than ReadLockLineCommand. It also has its own event field and Raise method, separate
			// from OnReadStatus.
			ReadLockStatusCommand task = new ReadLockStatusCommand();
			RemoveHeartbeat();
			lock (GetSyncRoot())
			{
				GetDeferredCommands().Add(task);
			}
		}

		/// <summary>
		/// 电子锁读按钮状态命令
		/// </summary>
		public void ReadButtonStatus()
		{
			// Button status uses ReadLockStringCommand and lamp status uses ReadLockListCommand.
			// Like the other reads, the call only leaves the command queued.
			ReadLockStringCommand task = new ReadLockStringCommand();
			RemoveHeartbeat();
			lock (GetSyncRoot())
			{
				GetDeferredCommands().Add(task);
			}
		}

		/// <summary>
		/// 电子锁读灯状态命令 
		/// </summary>
		public void ReadLampStatus()
		{
			ReadLockListCommand task = new ReadLockListCommand();
			RemoveHeartbeat();
			lock (GetSyncRoot())
			{
				GetDeferredCommands().Add(task);
			}
		}

		/// <summary>
		/// 电子锁亮灯命令(点灭光)
		/// </summary>
		/// <param name="address">地址</param>
		/// <param name="lightMode">灯光色</param>
		public void LightLamp(byte address, LightMode lightMode)
		{
			// Targets a single address with one LightMode. LightLampList covers a consecutive run
			// with a single command instead of one command per address.
			SetLightModeCommand task = new SetLightModeCommand();
			task.Address = address;
			task.LightMode = lightMode;
			RemoveHeartbeat();
			lock (GetSyncRoot())
			{
				GetDeferredCommands().Add(task);
			}
		}

		/// <summary>
		/// 电子锁续灯命令
		/// </summary>
		/// <param name="start">开始地址</param>
		/// <param name="lightModes">灯光色</param>
		public void LightLampList(byte start, List<LightMode> lightModes)
		{
			// The start address is stored in the command's Channel field and the list is handed
			// over as is, with no length or null check here.
			WriteLightModesCommand task = new WriteLightModesCommand();
			task.Channel = start;
			task.LightModes = lightModes;
			RemoveHeartbeat();
			lock (GetSyncRoot())
			{
				GetDeferredCommands().Add(task);
			}
		}
		#endregion

		#region OnEventAndTriggerMethod
		#region StandardEvent
		/// <summary>
		/// 当进行 <c>ReadStatus()</c> 操作并获取通讯服务器确认之后触发
		/// </summary>
		public event EventHandler<EleLockEventArgs> OnReadStatus
		{
			// Lock-free subscribe: read the current delegate, combine it with the new handler, and
			// swap the result in only if the field still holds what was read. If another thread
			// changed the field in between, CompareExchange returns that other value, the
			// comparison fails and the loop retries. As a result, no concurrent add or remove is
			// lost.
			add
			{
				EventHandler<EleLockEventArgs> handler;
				EventHandler<EleLockEventArgs> comparedHandler;
				do
				{
					handler = this.m_OnReadStatus;
					EventHandler<EleLockEventArgs> newHandler = (EventHandler<EleLockEventArgs>)Delegate.Combine(handler, value);
					comparedHandler = Interlocked.CompareExchange(ref this.m_OnReadStatus, newHandler, handler);
				} while ((object)comparedHandler != (object)handler);
			}
			// Uses the same retry loop with Delegate.Remove. Removing a handler that was never
			// added leaves the list unchanged. Removing the last handler sets the field to null,
			// which the Raise method treats as having no subscribers.
			remove
			{
				EventHandler<EleLockEventArgs> handler;
				EventHandler<EleLockEventArgs> comparedHandler;
				do
				{
					handler =this.m_OnReadStatus;
					EventHandler<EleLockEventArgs> newHandler = (EventHandler<EleLockEventArgs>)Delegate.Remove(handler, value);
					comparedHandler = Interlocked.CompareExchange(ref this.m_OnReadStatus, newHandler, handler);
				} while ((object)comparedHandler != (object)handler);
			}
		}

		/// <summary>
		/// 当进行 <c>ReadStatus1()</c> 操作并获取通讯服务器确认之后触发
		/// </summary>
		public event
		    EventHandler<EleLockEventArgs> OnReadStatus1
		{
			// Same compare-exchange pattern as OnReadStatus, applied to m_OnReadStatus1; the two
			// events below repeat it for their own fields.
			add
			{
				EventHandler<EleLockEventArgs> handler;
				EventHandler<EleLockEventArgs> comparedHandler;
				do
				{
					handler = this.m_OnReadStatus1;
					EventHandler<EleLockEventArgs> newHandler = (EventHandler<EleLockEventArgs>)Delegate.Combine(handler, value);
					comparedHandler = Interlocked.CompareExchange(ref this.m_OnReadStatus1, newHandler, handler);
				} while ((object)comparedHandler != (object)handler);
			}
			remove
			{
				EventHandler<EleLockEventArgs> handler;
				EventHandler<EleLockEventArgs> comparedHandler;
				do
				{
					handler = this.m_OnReadStatus1;
					EventHandler<EleLockEventArgs> newHandler = (EventHandler<EleLockEventArgs>)Delegate.Remove(handler, value);
					comparedHandler = Interlocked.CompareExchange(ref this.m_OnReadStatus1, newHandler, handler);
				} while ((object)comparedHandler != (object)handler);
			}
		}

		/// <summary>
		/// 当进行 <c>ReadButtonStatus()</c> 操作并获取通讯服务器确认之后触发
		/// </summary>
		public event
		    EventHandler<EleLockEventArgs> OnReadButtonStatus
		{
			add
			{
				EventHandler<EleLockEventArgs> handler;
				EventHandler<EleLockEventArgs> comparedHandler;
				do
				{
					handler = this.m_OnReadButtonStatus;
					EventHandler<EleLockEventArgs> newHandler = (EventHandler<EleLockEventArgs>)Delegate.Combine(handler, value);
					comparedHandler = Interlocked.CompareExchange(ref this.m_OnReadButtonStatus, newHandler, handler);
				} while ((object)comparedHandler != (object)handler);
			}
			remove
			{
				EventHandler<EleLockEventArgs> handler;
				EventHandler<EleLockEventArgs> comparedHandler;
				do
				{
					handler = this.m_OnReadButtonStatus;
					EventHandler<EleLockEventArgs> newHandler = (EventHandler<EleLockEventArgs>)Delegate.Remove(handler, value);
					comparedHandler = Interlocked.CompareExchange(ref this.m_OnReadButtonStatus, newHandler, handler);
				} while ((object)comparedHandler != (object)handler);
			}
		}

		/// <summary>
		/// 当进行 <c>ReadLampStatus()</c> 操作并获取通讯服务器确认之后触发
		/// </summary>
		public event EventHandler<EleLockEventArgs> OnReadLampStatus
		{
			add
			{
				EventHandler<EleLockEventArgs> handler;
				EventHandler<EleLockEventArgs> comparedHandler;
				do
				{
					handler = this.m_OnReadLampStatus;
					EventHandler<EleLockEventArgs> newHandler = (EventHandler<EleLockEventArgs>)Delegate.Combine(handler, value);
					comparedHandler = Interlocked.CompareExchange(ref this.m_OnReadLampStatus, newHandler, handler);
				} while ((object)comparedHandler != (object)handler);
			}
			remove
			{
				EventHandler<EleLockEventArgs> handler;
				EventHandler<EleLockEventArgs> comparedHandler;
				do
				{
					handler = this.m_OnReadLampStatus;
					EventHandler<EleLockEventArgs> newHandler = (EventHandler<EleLockEventArgs>)Delegate.Remove(handler, value);
					comparedHandler = Interlocked.CompareExchange(ref this.m_OnReadLampStatus, newHandler, handler);
				} while ((object)comparedHandler != (object)handler);
			}
		}
		#endregion

		#region Trigger
		/// <summary>
		/// Copies the field into a local first, so a concurrent remove that sets it to null cannot
		/// slip in between the null check and the call. Any exception from a subscriber is caught
		/// and reported together with this device and the arguments. Because a multicast delegate
		/// stops at the first handler that throws, later subscribers are not called for that event.
		/// </summary>
		internal void RaiseReadStatus(EleLockEventArgs e)
		{
			try
			{
				EventHandler<EleLockEventArgs> handler = m_OnReadStatus;
				if (handler != null)
				{
					handler(this, e);
				}
			}
			catch (Exception exception)
			{
				EventSubscriber.ReportUnhandled(new UnhandledEventExceptionEventArgs(this, e, exception));
			}
		}

		/// <summary>
		/// Same pattern as RaiseReadStatus, reading m_OnReadStatus1; the two Raise methods below do
		/// the same for their fields.
		/// </summary>
		internal void RaiseReadStatus1(EleLockEventArgs e)
		{
			try
			{
				EventHandler<EleLockEventArgs> handler = m_OnReadStatus1;
				if (handler != null)
				{
					handler(this, e);
				}
			}
			catch (Exception exception)
			{
				EventSubscriber.ReportUnhandled(new UnhandledEventExceptionEventArgs(this, e, exception));
			}
		}

		internal void RaiseReadButtonStatus(EleLockEventArgs e)
		{
			try
			{
				EventHandler<EleLockEventArgs> handler = m_OnReadButtonStatus;
				if (handler != null)
				{
					handler(this, e);
				}
			}
			catch (Exception exception)
			{
				EventSubscriber.ReportUnhandled(new UnhandledEventExceptionEventArgs(this, e, exception));
			}
		}

		internal void RaiseReadLampStatus(EleLockEventArgs e)
		{
			try
			{
				EventHandler<EleLockEventArgs> handler = m_OnReadLampStatus;
				if (handler != null)
				{
					handler(this, e);
				}
			}
			catch (Exception exception)
			{
				EventSubscriber.ReportUnhandled(new UnhandledEventExceptionEventArgs(this, e, exception));
			}
		}
		#endregion
		#endregion

		#region Internal Methods
		/// <summary>
		/// A null client throws before anything runs. The base processing runs first and its
		/// returned statistics are discarded, so the value returned here counts only the single
		/// command this override may execute.
		/// </summary>
		internal override CommunicationStatistics ProcessCommands(ICommunicationClient communicationClient)
		{
			if (communicationClient == null)
			{
				throw new ArgumentNullException("communicationClient");
			}
			// Lock commands and heartbeats are queued on the base device.
			base.ProcessCommands(communicationClient);

			CommunicationStatistics statistics = null;

			// Execution happens while the GetStatisticsLock object is held, so calls that lock the
			// same object cannot overlap around Execute.
			lock (GetStatisticsLock())
			{
				if (statistics == null)
				{
					statistics = new CommunicationStatistics();
				}

				PtlCommand task = null;
				// The head is only peeked here, not removed. The sync-root lock is released before
				// Execute, so public methods can keep queuing while the command runs.
				lock (GetSyncRoot())
				{
					if (statistics == null || statistics.TotalCount == 0)
					{
						if (GetDeferredCommands().Count > 0)
						{
							// For appended commands, index 0 is the oldest entry. With an empty
							// list, task stays null and the method returns the new, unused
							// statistics object.
							task = GetDeferredCommands()[0];
						}
					}
				}

				if (task != null)
				{
					// 如果还没拿到数据包，那就需要新建一个统计器。
					if (statistics == null)
					{
						statistics = new CommunicationStatistics();
					}

					// The statistics are merged whether or not the command succeeded, so failed
					// attempts are still counted.
					ExecutionResult result = task.Execute(this, communicationClient);
					statistics.Merge(result.GetStatistics());

					if (result.GetSuccess())
					{
						lock (GetSyncRoot())
						{
							// Removes the executed object itself rather than index 0, because
							// another command may have been inserted ahead of it while the lock
							// was released. On failure the command stays queued and is picked
							// again by the next call.
							GetDeferredCommands().Remove(task);
						}
					}
				}
			}

			return statistics;
		}
		#endregion
	}

}
namespace Ptl.Device
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.Threading;
	using Ptl.Device.Communication;
	using Commands;
	using Execution;
	using NfcCommands;

	/// <summary>
	/// <c>PtlNFC</c> 定义了 PTL NFC 读取器设备，应答器感应标签业务。
	/// </summary>
	[Serializable]
	public class PtlNFC : PtlDevice
	{
		#region EventField
		/// <summary>
		/// 当发出 <c>Read()</c> 之后触发
		/// </summary>
		[NonSerialized]
		private EventHandler<PtlNFCEventArgs> m_OnRead;

		#endregion

		#region PublicField

		/// <summary>
		/// 设备逻辑层子类型
		/// </summary>
		public PtlNFCType MinorType
		{
			// Defaults to Normal. Nothing in this class reads it.
			get { return m_MinorType; }
			set { this.m_MinorType = value; }
		}

		#endregion

		#region 类变量

		/// <summary>
		/// 设备逻辑层子类型
		/// </summary>
		private PtlNFCType m_MinorType = PtlNFCType.Normal;

		#endregion

		#region 构造方法
		/// <summary>
		/// 初始化 PtlNFC 类的新实例
		/// </summary>
		public PtlNFC()
		{
			// 指定设备的主类型为 NFC 。
			MajorType = PtlDeviceType.PtlNFC;
		}
		#endregion

		#region 公有方法

		/// <summary>
		/// 初始化设备，通常都是是在电量重启之后调用。
		/// </summary>
		public override void Initialize()
		{
			// 清除发送命令队列。
			ClearCommandQueue();

			// 清除并识通讯统计。
			ResetCommunicationStatistics();
		}

		/// <summary>
		/// 刷新设备
		/// </summary>
		public override void Refresh()
		{
			// 目前 PtlNFC 不需要任何刷新操作
		}

		/// <summary>
		/// 获取此设备当前 NFC 读取到的数据
		/// </summary>
		public void Read()
		{
			// Each call queues its own ReadNfcTagCommand. Calling Read three times before
			// processing therefore queues three reads, which are run on three separate
			// ProcessCommands calls.
			ReadNfcTagCommand task = new ReadNfcTagCommand();
			RemoveHeartbeat();
			lock (GetSyncRoot())
			{
				GetDeferredCommands().Add(task);
			}
		}
		#endregion

		#region OnEventAndTriggerMethod
		#region StandardEvent
		/// <summary>
		/// 当发出 <c>Read()</c> 之后触发
		/// </summary>
		public event EventHandler<PtlNFCEventArgs> OnRead
		{
			// Same compare-exchange add and remove pattern as the lock events, applied to
			// m_OnRead.
			add
			{
				EventHandler<PtlNFCEventArgs> handler;
				EventHandler<PtlNFCEventArgs> comparedHandler;
				do
				{
					handler = this.m_OnRead;
					EventHandler<PtlNFCEventArgs> newHandler = (EventHandler<PtlNFCEventArgs>) Delegate.Combine(handler, value);
					comparedHandler = Interlocked.CompareExchange(ref this.m_OnRead, newHandler, handler);
				} while ((object) comparedHandler != (object) handler);
			}
			remove
			{
				EventHandler<PtlNFCEventArgs> handler;
				EventHandler<PtlNFCEventArgs> comparedHandler;
				do
				{
					handler = this.m_OnRead;
					EventHandler<PtlNFCEventArgs> newHandler = (EventHandler<PtlNFCEventArgs>) Delegate.Remove(handler, value);
					comparedHandler = Interlocked.CompareExchange(ref this.m_OnRead, newHandler, handler);
				} while ((object) comparedHandler != (object) handler);
			}
		}
		#endregion

		#region Trigger
		/// <summary>
		/// Copies the delegate before the null check and reports subscriber exceptions instead of
		/// letting them escape, like the lock device's Raise methods.
		/// </summary>
		internal void RaiseRead(PtlNFCEventArgs e)
		{
			try
			{
				EventHandler<PtlNFCEventArgs> handler = this.m_OnRead;
				if (handler != null)
				{
					handler(this, e);
				}
			}
			catch (Exception exception)
			{
				EventSubscriber.ReportUnhandled(new UnhandledEventExceptionEventArgs(this, e, exception));
			}
		}
		#endregion
		#endregion

		#region Internal Methods
		/// <summary>
		/// Runs the same head-of-queue steps as PtlEleLock.ProcessCommands: the null client check,
		/// the base call, at most one executed command, and removal only on success.
		/// </summary>
		internal override CommunicationStatistics ProcessCommands(ICommunicationClient communicationClient)
		{
			if (communicationClient == null)
			{
				throw new ArgumentNullException("communicationClient");
			}
			// Lock commands and heartbeats are queued on the base device.
			base.ProcessCommands(communicationClient);

			CommunicationStatistics statistics = null;

			lock (GetStatisticsLock())
			{
				if (statistics == null)
				{
					statistics = new CommunicationStatistics();
				}

				PtlCommand task = null;
				lock (GetSyncRoot())
				{
					if (statistics == null || statistics.TotalCount == 0)
					{
						if (GetDeferredCommands().Count > 0)
						{
							task = GetDeferredCommands()[0];
						}
					}
				}

				if (task != null)
				{
					// 如果还没拿到数据包，那就需要新建一个统计器。
					if (statistics == null)
					{
						statistics = new CommunicationStatistics();
					}

					ExecutionResult result = task.Execute(this, communicationClient);
					statistics.Merge(result.GetStatistics());

					if (result.GetSuccess())
					{
						lock (GetSyncRoot())
						{
							GetDeferredCommands().Remove(task);
						}
					}
				}
			}

			return statistics;
		}

		#endregion
	}
}
namespace Ptl.Device
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.Xml.Serialization;

	/// <summary>
	/// <c>PtlNFCEventArgs</c> 类定义了与 PtlNFC 读取器相关的事件参数。
	/// </summary>
	public class PtlNFCEventArgs : EventArgs
	{
		private string m_Code;

		/// <summary>
		/// 初始化 <c>PtlNFCEventArgs</c> 类的新实例
		/// </summary>
		/// <param name="code">读取到的条码</param>
		public PtlNFCEventArgs(string code)
		{
			// The code is set once here and the setter is private, so handlers cannot change it on
			// the arguments object. A null code is stored as given.
			this.Code = code;
		}

		/// <summary>
		/// Get NFC读取器扫描到的条码信息
		/// </summary>
		public string Code
		{
			get { return this.m_Code; }
			private set { this.m_Code = value; }
		}
	}
}
namespace Ptl.Device
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.Threading;
	using System.Xml.Serialization;

	using Ptl.Device.Communication;
	using CollectInputs;
	using Commands;
	using Execution;
	using GetRunStatus;

	/// <summary>
	/// <c>MTC</c> 类定义了微型操作台设备<c>PtlDevice</c>。
	/// </summary>
	[Serializable] 
	public class MTC : PtlDevice
	{
		#region EventField
		/// <summary>
		/// 当在微型操作台接收到信息时触发
		/// </summary>
		[NonSerialized]
		private EventHandler<MTCCollectInputArgs> m_InputCollect;
		#endregion

		#region PublicField
		/// <summary>
		/// 设备逻辑层子类型
		/// </summary>
		public PtlMTCType MinorType
		{
			// Defaults to P4. Nothing in this class reads it.
			get { return m_MinorType; }
			set { m_MinorType = value; }
		}
		/// <summary>
		/// 表面码文本字符的编码。
		/// </summary>
		public static Encoding SurfaceTextEncoding
		{
			get
			{
			    // The encoding is created on first read and shared by every MTC instance, because
			    // the field is static. Encoding.GetEncoding throws ArgumentException when the
			    // runtime has no gb2312 code page, for example on .NET Core without a registered
			    // code-pages provider. In that case UTF-8 is stored and kept from then on.
			    if (m_SurfaceTextEncoding == null)
			    {
			        try
			        {
			            m_SurfaceTextEncoding = Encoding.GetEncoding("gb2312");
			        }
			        catch (ArgumentException)
			        {
			            m_SurfaceTextEncoding = Encoding.UTF8;
			        }
			    }
			    return m_SurfaceTextEncoding;
			}
			set
			{
			    // Rejecting null means the lazy default in the getter applies only until a value
			    // is first stored.
			    if (value == null)
			    {
			        throw new ArgumentNullException("value");
			    }
			    m_SurfaceTextEncoding = value;
			}
		}
		/// <summary>
		/// 使能输入收集
		/// </summary>
		[XmlIgnore, SoapIgnore]
		public bool EnableCollectInput
		{
			// ProcessCommands reads this flag on every call: true keeps one CollectInputsCommand
			// queued, and false removes all of them. XmlIgnore and SoapIgnore keep it out of XML
			// and SOAP output. Its field is not marked NonSerialized, so binary serialization of
			// this Serializable class still includes it.
			get { return m_EnableCollectInput; }
			set { m_EnableCollectInput = value; }
		}
		#endregion

		#region 类变量
		/// <summary>
		/// 表面码文本字符的编码。
		/// </summary>
		private static Encoding m_SurfaceTextEncoding;
		/// <summary>
		/// 使能输入收集
		/// </summary>
		private bool m_EnableCollectInput;
		/// <summary>
		/// 设备逻辑层子类型
		/// </summary>
		private PtlMTCType m_MinorType = PtlMTCType.P4;
		/// <summary>
		/// 一号微动开关状态
		/// </summary>
		private MTCStatus m_StatusOne;
		/// <summary>
		/// 二号微动开关状态
		/// </summary>
		private MTCStatus m_StatusTwo;
		/// <summary>
		/// 三号微动开关状态
		/// </summary>
		private MTCStatus m_StatusThree;
		/// <summary>
		/// 四号微动开关状态
		/// </summary>
		private MTCStatus m_StatusFour;
		#endregion

		#region 构造方法
		/// <summary>
		/// 初始化 MTC 类的新实例
		/// </summary>
		public MTC()
		{
			MajorType = PtlDeviceType.PtlMTC;
		}
		#endregion

		#region 公有方法
		/// <summary>
		/// 初始化设备，通常都是是在电量重启之后调用。
		/// </summary>
		public override void Initialize()
		{
			// 清除发送命令队列。
			ClearCommandQueue();

			// 清除并识通讯统计。
			ResetCommunicationStatistics();
		}
		/// <summary>
		/// 刷新设备
		/// </summary>
		public override void Refresh()
		{
		}
		/// <summary>
		/// 设置微型操作台输入设置信息。
		/// </summary>
		/// <param name="number">指定的微动开关
		/// <example>One</example>
		/// <example>Two</example>
		/// <example>Three</example>
		/// <example>Four</example>
		/// <example>All</example></param>
		/// <param name="status">需要设置的值</param>
		public void SetPush(MTCNumber number, MTCStatus status)
		{
			// Only the chosen switch's stored state changes, while All sets all four. An MTCNumber
			// value outside these cases changes nothing, yet the four stored states are still
			// queued again. Example: after SetPush(All, None) and then SetPush(Two, Push), the
			// queued command carries None, Push, None, None.
			switch (number)
			{
				case MTCNumber.One:
					this.m_StatusOne = status;
					break;
				case MTCNumber.Two:
					this.m_StatusTwo = status;
					break;
				case MTCNumber.Three:
					this.m_StatusThree = status;
					break;
				case MTCNumber.Four:
					this.m_StatusFour = status;
					break;
				case MTCNumber.All:
					this.m_StatusOne = status;
					this.m_StatusTwo = status;
					this.m_StatusThree = status;
					this.m_StatusFour = status;
					break;
				default:
					break;
			}
			SendPushStatus();
		}
		/// <summary>
		/// 设置微型操作台输入设置信息。
		/// </summary>
		/// <param name="one">一号微动开关的值</param>
		/// <param name="two">二号微动开关的值</param>
		/// <param name="three">三号微动开关的值</param>
		/// <param name="four">四号微动开关的值</param>
		public void SetPush(MTCStatus one, MTCStatus two, MTCStatus three, MTCStatus four)
		{
			// All four stored states are replaced before a single command is queued.
			this.m_StatusOne = one;
			this.m_StatusTwo = two;
			this.m_StatusThree = three;
			this.m_StatusFour = four;
			SendPushStatus();
		}
		#endregion

		#region 私有方法
		/// <summary>
		/// 将当前四个微动开关的设置值作为命令放到队列最前面。
		/// </summary>
		private void SendPushStatus()
		{
			// The command always carries all four stored states, not only the one just changed, so
			// each queued command holds a complete set.
			GetRunStatusCommand task = new GetRunStatusCommand();
			task.FirstStatus = this.m_StatusOne;
			task.SecondStatus = this.m_StatusTwo;
			task.ThirdStatus = this.m_StatusThree;
			task.FourthStatus = this.m_StatusFour;
			RemoveHeartbeat();
			lock (GetSyncRoot())
			{
				// An older switch command still queued carries an older state: this one replaces it.
				for (int i = GetDeferredCommands().Count - 1; i >= 0; i--)
				{
					if (GetDeferredCommands()[i] is GetRunStatusCommand)
						GetDeferredCommands().RemoveAt(i);
				}
				// Inserting at index 0 puts this command ahead of any waiting read or collect
				// command, so the next ProcessCommands call picks it first. A command already
				// executing at that moment is still removed correctly afterwards, because removal
				// matches the object.
				GetDeferredCommands().Insert(0, task);
			}
		}
		#endregion

		#region OnEventAndTriggerMethod
		#region StandardEvent
		/// <summary>
		/// 当在微型操作台收到信息时候触发
		/// </summary>
		public event EventHandler<MTCCollectInputArgs> InputCollect
		{
			// Same compare-exchange add and remove pattern as the other device events, applied to
			// m_InputCollect.
			add
			{
				EventHandler<MTCCollectInputArgs> handler;
				EventHandler<MTCCollectInputArgs> comparedHandler;
				do
				{
					handler = this.m_InputCollect;
					EventHandler<MTCCollectInputArgs> newHandler = (EventHandler<MTCCollectInputArgs>)Delegate.Combine(handler, value);
					comparedHandler = Interlocked.CompareExchange(ref this.m_InputCollect, newHandler, handler);
				} while ((object)comparedHandler != (object)handler);
			}
			remove
			{
				EventHandler<MTCCollectInputArgs> handler;
				EventHandler<MTCCollectInputArgs> comparedHandler;
				do
				{
					handler = this.m_InputCollect;
					EventHandler<MTCCollectInputArgs> newHandler = (EventHandler<MTCCollectInputArgs>)Delegate.Remove(handler, value);
					comparedHandler = Interlocked.CompareExchange(ref this.m_InputCollect, newHandler, handler);
				} while ((object)comparedHandler != (object)handler);
			}
		}
		#endregion

		#region Trigger
		/// <summary>
		/// Copies the delegate before the null check and passes subscriber exceptions to
		/// ReportUnhandled, like the other Raise methods.
		/// </summary>
		internal void RaiseInputCollect(MTCCollectInputArgs e)
		{
			try
			{
				EventHandler<MTCCollectInputArgs> handler = m_InputCollect;
				if (handler != null)
				{
					handler(this, e);
				}
			}
			catch (Exception exception)
			{
				EventSubscriber.ReportUnhandled(new UnhandledEventExceptionEventArgs(this, e, exception));
			}
		}
		#endregion
		#endregion
		#region Internal Methods
		/// <summary>
		/// Before the shared head-of-queue execution, this override brings the queue in line with
		/// EnableCollectInput under the sync-root lock.
		/// </summary>
		internal override CommunicationStatistics ProcessCommands(ICommunicationClient communicationClient)
		{
			if (communicationClient == null)
			{
				throw new ArgumentNullException("communicationClient");
			}
			// Lock commands and heartbeats are queued on the base device.
			base.ProcessCommands(communicationClient);

			CommunicationStatistics statistics = null;

			lock (GetStatisticsLock())
			{
				if (statistics == null)
				{
					statistics = new CommunicationStatistics();
				}

				PtlCommand task;
				lock (GetSyncRoot())
				{
					if (EnableCollectInput)
					{
					    // Only one CollectInputsCommand is kept. It is appended at the tail when
					    // none is present, so it waits behind commands queued earlier. While
					    // collection stays enabled, once it succeeds and is removed, the next call
					    // adds it again.
					    bool existInputCollect=false;
                        for (int i = GetDeferredCommands().Count-1; i >= 0; i--)
                        {
                            if (GetDeferredCommands()[i] is CollectInputsCommand)
                            {
                                existInputCollect = true;
                                break;
                            }
                        }
                        if (existInputCollect ==false)
                        {
                            GetDeferredCommands().Add(new CollectInputsCommand());
                        }
                    }
					else
					{
					    // Walking backwards keeps indexes valid while RemoveAt shifts later
					    // entries down. Disabling drops every queued collect command, including
					    // one at the head that has not yet succeeded.
					    for (int i = GetDeferredCommands().Count - 1; i >= 0; i--)
					    {
					        if (GetDeferredCommands()[i] is CollectInputsCommand)
					        {
					            GetDeferredCommands().RemoveAt(i);
					        }
					    }
					}
				}

				task = null;
				lock (GetSyncRoot())
				{
					// From here on the steps match the other devices: peek at the head, execute
					// it, merge its statistics, and remove it only on success.
					if (statistics == null || statistics.TotalCount == 0)
					{
						if (GetDeferredCommands().Count > 0)
						{
							task = GetDeferredCommands()[0];
						}
					}
				}

				if (task != null)
				{
					// 如果还没拿到数据包，那就需要新建一个统计器。
					if (statistics == null)
					{
						statistics = new CommunicationStatistics();
					}

					ExecutionResult result = task.Execute(this, communicationClient);
					statistics.Merge(result.GetStatistics());

					if (result.GetSuccess())
					{
						lock (GetSyncRoot())
						{
							GetDeferredCommands().Remove(task);
						}
					}
				}
			}

			return statistics;
		}
		#endregion
	}
}
namespace Ptl.Device
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// <c>MTCCollectInputArgs</c> 类定义了与微型操作台设备相关的事件参数。
    /// </summary>
    public class MTCCollectInputArgs : EventArgs
    {
        /// <summary>
        /// 初始化微型操作台收集输入的新实例
        /// </summary>
        /// <param name="result">返回微型操作台需要的值</param>
        public MTCCollectInputArgs(MTCGetInputStatusResult result)
        {
            // Result is assigned only here, and the private setter keeps it fixed for handlers.
            this.Result = result;
        }
        /// <summary>
        /// 微型操作台需要的输入值
        /// </summary>
        public MTCGetInputStatusResult Result
        {
            get;
            private set;
        }
    }
}
namespace Ptl.Device
{
	using System;
	using System.Collections.Generic;
	using System.Text;

	/// <summary>
	/// <c>MTCGetRunStatusResult</c> 类定义了<c>MTC</c> 类获取设备运行状态命令的结果。
	/// </summary>
	public class MTCGetRunStatusResult
	{
		/// <summary>
		/// 初始化 MTCGetRunStatusResult 类的新实例
		/// </summary>
		/// <param name="data">设备返回的数据</param>
		public MTCGetRunStatusResult(byte[] data)
		{
			//data[3]: 四个微动开关的状态，每两位一个
			string bits = Convert.ToString(data[3], 2);
			// Convert.ToString drops leading zeros, so padding to eight characters is needed
			// before taking fixed two-character slices. Without the padding, a value such as 5,
			// which gives "101", would make Substring throw. Only data[3] is read, so data must
			// hold at least four bytes.
			bits = bits.PadLeft(8, '0');
			// Switch one comes from the lowest two bits and switch four from the highest. Example:
			// data[3] = 0x19 gives "00011001", so the slices "01", "10", "01" and "00" yield Push,
			// Back, Push, None in that order.
			States.Add(GetBinText(bits.Substring(6, 2)));
			States.Add(GetBinText(bits.Substring(4, 2)));
			States.Add(GetBinText(bits.Substring(2, 2)));
			States.Add(GetBinText(bits.Substring(0, 2)));
		}

		/// <summary>
		/// Maps a two-character slice to a status. "11" and any other text fall back to None, so
		/// they cannot be told apart from "00".
		/// </summary>
		private MTCStatus GetBinText(string data)
		{
			if (data == "00")
				return MTCStatus.None;
			if (data == "01")
				return MTCStatus.Push;
			if (data == "10")
				return MTCStatus.Back;
			return MTCStatus.None;
		}
		/// <summary>
		/// The constructor fills this list. The field initializer runs before the constructor body,
		/// which is why the Add calls there find a list ready. Because it is a public field,
		/// callers can replace or change it.
		/// </summary>
		public List<MTCStatus> States = new List<MTCStatus>();
	}
}
