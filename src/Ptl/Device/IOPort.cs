/*
 * Abstract base for a device port. It holds a per-port command list guarded by a private lock, a
 * parent device reference, an index, remarks and an AppearanceChanged event. Internal accessors
 * give other device code the lock and the list, and that code must take GetSyncRoot before
 * touching GetCommands; ClearCommandQueue does so. Initialize, Refresh and
 * GetCommunicationStatistics are virtual with minimal defaults. RaiseAppearanceChanged forwards
 * the event through the shared EventDispatcher.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;
using System.Xml.Serialization;
using Commands;
using EventDispatch;
using Ptl.Device.Communication;

namespace Ptl.Device
{
	/// <summary>
	/// 代表输入/输出端口的抽象类。
	/// </summary>
	[Serializable, XmlInclude(typeof(InputPort)), XmlInclude(typeof(Lighthouse)),
	 XmlInclude(typeof(Scanner)), SoapInclude(typeof(InputPort)), SoapInclude(typeof(Lighthouse)),
	 SoapInclude(typeof(Scanner)), DebuggerDisplay("Index = {Index}")]
	public abstract class IOPort
	{
		#region Fields
		/// <summary>
		/// Lock object for _commandQueue. GetSyncRoot exposes it so code outside this class can
		/// serialize with ClearCommandQueue.
		/// </summary>
		private readonly Object
			_localSyncRoot = new Object();
		private readonly Collection<PtlCommand>
			_commandQueue = new Collection<PtlCommand>();
		/// <summary>
		/// A separate lock exposed only through GetStateLock; nothing in this class takes it.
		/// </summary>
		private readonly Object
			_localThisLock = new Object();
		/// <summary>
		/// Excluded from binary serialization here, and from XML/SOAP by the property attributes,
		/// so Tag does not survive a round trip.
		/// </summary>
		[NonSerialized]
		private Object
			_tag;
		private String
			_remarks;
		private PtlDevice
			_owner;
		private Byte
			_index;
		/// <summary>
		/// Handlers are not serialized, so a deserialized port starts with no subscribers.
		/// </summary>
		[NonSerialized]
		private EventHandler
			_appearanceChanged;
		#endregion
		#region Properties
		/// <summary>
		/// 获取或设置 ，使您可以将自己的任意值存储在与此数据包关联的自定义属性中。
		/// </summary>
		/// <value>任意对象。</value>
		[XmlIgnore, SoapIgnore]
		public Object Tag
		{
			get
			{
				return this._tag;
			}
			set
			{
				this._tag = value;
			}
		}
		/// <summary>
		/// 获取或设置单个端口的备注信息。
		/// </summary>
		/// <value>单个端口的备注信息。</value>
		/// <since>1.8.0</since>
		public String Remarks
		{
			get
			{
				return this._remarks;
			}
			set
			{
				this._remarks = value;
			}
		}
		/// <summary>
		/// 获取或设置 的父设备。
		/// </summary>
		/// <value> 的父设备或 null。</value>
		[XmlIgnore, SoapIgnore]
		public virtual PtlDevice Owner
		{
			get
			{
				return this._owner;
			}
			set
			{
				this._owner = value;
			}
		}
		/// <summary>
		/// 获取或设置 的索引号。
		/// </summary>
		/// <value> 的索引号。</value>
		public virtual Byte Index
		{
			get
			{
				return this._index;
			}
			set
			{
				this._index = value;
			}
		}
		internal Object GetSyncRoot()
		{
			return this._localSyncRoot;
		}
		/// <summary>
		/// Returns the live list, not a copy; callers must hold GetSyncRoot while reading or
		/// changing it.
		/// </summary>
		internal Collection<PtlCommand> GetCommands()
		{
			return this._commandQueue;
		}
		/// <summary>
		/// 获取 CommandCount。
		/// </summary>
		/// <value> CommandCount。</value>
		/// <since>1.4.4.0</since>
		public virtual Int32 CommandCount
		{
			// Reads Count without taking the sync root, so the value may already be stale when the
			// caller uses it.
			get
			{
				return this._commandQueue.Count;
			}
		}
		internal Object GetStateLock()
		{
			return this._localThisLock;
		}

		#endregion
		#region Others

		/// <summary>
		/// 发生于 <see cref="Ptl.Device.IOPort"/> 工作状态（如工作颜色）发生改变后。
		/// </summary>
		/// <since>1.2.3.2</since>
		public event EventHandler AppearanceChanged
		{
			add
			{
				// Lock-free subscribe: combine onto a snapshot and publish it with
				// CompareExchange. If another thread changed the field in between, the returned
				// value differs from the snapshot and the loop retries with the newer list.
				EventHandler comparand = this._appearanceChanged;
				EventHandler snapshot;

				do
				{
					snapshot = comparand;
					comparand = Interlocked.CompareExchange<EventHandler>(ref this._appearanceChanged, (EventHandler)Delegate.Combine(snapshot, value), comparand);
				}
				while (comparand != snapshot);
			}
			remove
			{
				// Same compare-and-retry loop as add, but using Delegate.Remove; removing a
				// handler that is not subscribed leaves the list unchanged.
				EventHandler comparand = this._appearanceChanged;
				EventHandler snapshot;

				do
				{
					snapshot = comparand;
					comparand = Interlocked.CompareExchange<EventHandler>(ref this._appearanceChanged, (EventHandler)Delegate.Remove(snapshot, value), comparand);
				}
				while (comparand != snapshot);
			}
		}

		/// <summary>
		/// 引发 <see cref="Ptl.Device.IOPort.AppearanceChanged"/> 事件。
		/// </summary>
		/// <param name="e">包含要处理的事件的对象。</param>
		/// <since>1.2.3.2</since>
		protected virtual void OnAppearanceChanged(EventArgs e)
		{
			// Copied to a local so that a concurrent unsubscribe between the null check and the
			// dispatch cannot leave a null delegate.
			EventHandler appearanceChanged = this._appearanceChanged;

			if (appearanceChanged != null)
			{
				EventDispatcher.Instance().RaiseEvent(appearanceChanged, this, e);
			}
		}

		/// <summary>
		/// 引发 <see cref="Ptl.Device.IOPort.AppearanceChanged"/> 事件。
		/// </summary>
		internal void RaiseAppearanceChanged()
		{
			this.OnAppearanceChanged(EventArgs.Empty);
		}
		#endregion
		#region Methods
		/// <summary>
		/// 从 <see cref="Ptl.Device.IOPort"/> 中移除所有待执行的命令。
		/// </summary>
		public virtual void ClearCommandQueue()
		{
			lock (_localSyncRoot)
			{
				_commandQueue.Clear();
			}
		}

		/// <summary>
		/// 对 <see cref="Ptl.Device.IOPort"/> 进行初始化。
		/// </summary>
		public virtual void Initialize()
		{
			// Only empties the pending command list; no other state is reset.
			this.ClearCommandQueue();
		}

		/// <summary>
		/// 刷新 <see cref="IOPort"/>。
		/// </summary>
		public virtual void Refresh()
		{
		}

		/// <summary>
		/// 获取周期性任务所执行的流量统计数据。
		/// </summary>
		/// <param name="communicationClient"><see cref="Ptl.Device.Communication.ICommunicationClient"/>。</param>
		/// <returns>周期性任务所执行的流量统计数据。</returns>
		internal virtual CommunicationStatistics GetCommunicationStatistics(ICommunicationClient communicationClient)
		{
			// Default for ports without periodic traffic: no statistics are reported.
			return null;
		}
		#endregion
		/// <summary>
		/// 初始化 <see cref="Ptl.Device.IOPort"/> 的新实例。
		/// </summary>
		protected IOPort()
		{
		}
	}
}
