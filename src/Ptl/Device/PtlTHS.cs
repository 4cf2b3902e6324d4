/*
 * Drives a temperature and humidity device through a deferred command list. WriteHumidity and Read
 * build commands and append them under the device's sync root. The periodic ProcessCommands call
 * takes the head of that list, runs it against the given communication client and removes it only
 * when execution reports success, so a failed command is retried on a later call. Readings reach
 * subscribers through ReadTHSValue, which the internal OnReadTHSValue raises; handler exceptions
 * go to EventSubscriber instead of the caller.
 */
using Commands;
using Execution;
using IndexCommands;
using Ptl.Device.Communication;
using System;
using System.Text;
using ThsCommands;

namespace Ptl.Device
{
    /// <summary>
    /// 代表 PTL THS。
    /// </summary>
    [Serializable]
    public class PtlTHS : PtlDevice
    {
        private PtlTHSType _minorType;
        private EventHandler<THSEventArgs> _ReadTHSValue;
        /// <summary>
        /// Shared by all PtlTHS instances and resolved lazily on the first read of
        /// SurfaceTextEncoding.
        /// </summary>
        private static Encoding _surfaceTextEncoding;

        /// <summary>
        /// 获取或设置 <see cref="Ptl.Device.PtlTHSType"/>。
        /// </summary>
        /// <value><see cref="Ptl.Device.PtlTHSType"/>。</value>
        public PtlTHSType MinorType
        {
            get
            {
                return _minorType;
            }
            set
            {
                _minorType = value;
            }
        }
        /// <summary>
        /// 获取或设置表面文本所用的 <see cref="System.Text.Encoding"/>。
        /// </summary>
        /// <value><see cref="System.Text.Encoding"/>。</value>
        /// <exception cref="System.ArgumentNullException">value</exception>
        public static Encoding SurfaceTextEncoding
        {
            get
            {
                // Lazy default: Big5 when the runtime can supply it, otherwise UTF-8, because
                // GetEncoding throws ArgumentException for an unavailable code page.
                if (_surfaceTextEncoding == null)
                {
                    try
                    {
                        _surfaceTextEncoding = Encoding.GetEncoding("Big5");
                    }
                    catch (ArgumentException)
                    {
                        _surfaceTextEncoding = Encoding.UTF8;
                    }
                }
                return _surfaceTextEncoding;
            }
            set
            {
                // Rejecting null keeps the field non-null after any explicit set, so the
                // Big5/UTF-8 fallback applies only before the first assignment.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                _surfaceTextEncoding = value;
            }
        }
        /// <summary>  
        /// 初始化 <see cref="Ptl.Device.PtlTHS"/> 的新实例。
        /// </summary>
        public PtlTHS()
        {
            MajorType = PtlDeviceType.PtlTHS;
        }
        /// <summary>
        /// 对 <see cref="Ptl.Device.PtlTHS"/> 进行初始化。
        /// </summary>
        public override void Initialize()
        {
            // Clears pending commands and resets the traffic counters; base.Initialize is not
            // called.
            ClearCommandQueue();
            ResetCommunicationStatistics();
        }
        /// <summary>
        /// 刷新 <see cref="Ptl.Device.PtlTHS"/>。 
        /// </summary>
        public override void Refresh()
        {
        }
        /// <summary>
        /// 向 <see cref="Ptl.Device.PtlTHS"/> 输出写数据。
        /// </summary>
        /// <param name="target">目标值。(精度0.01%)</param>
        public void WriteHumidity(ushort target)
        {
            // Values above 1000 are dropped silently: 1000 queues an IndexCommand, while 1001
            // queues nothing and throws nothing.
            if (target <= 1000)
            {
                PtlCommand c = new IndexCommand(target);
                RemoveHeartbeat();
                // Appended at the end of the list, so it runs after every command already queued.
                lock (this.GetSyncRoot())
                {
                    this.GetDeferredCommands().Add(c);
                }
            }
        }
        /// <summary>
        /// 从 <see cref="Ptl.Device.PtlTHS"/> 读取传感器的当前值。
        /// </summary>
        public void Read()
        {
            // Each call appends another read command; repeated calls are not merged.
            PtlCommand c = new ThsReadCommand();
            RemoveHeartbeat();
            lock (this.GetSyncRoot())
            {
                this.GetDeferredCommands().Add(c);
            }
        }
        public event EventHandler<THSEventArgs> ReadTHSValue
        {
            add
            {
                // Same compare-and-retry subscription loop as IOPort.AppearanceChanged.
                EventHandler<THSEventArgs> eventHandler = _ReadTHSValue;
                EventHandler<THSEventArgs> comparand;
                do
                {
                    comparand = eventHandler;
                    EventHandler<THSEventArgs> updated = (EventHandler<THSEventArgs>)Delegate.Combine(comparand, value);
                    eventHandler = global::System.Threading.Interlocked.CompareExchange<EventHandler<THSEventArgs>>(ref _ReadTHSValue, updated, comparand);
                }
                while (eventHandler != comparand);
            }
            remove
            {
                EventHandler<THSEventArgs> eventHandler = _ReadTHSValue;
                EventHandler<THSEventArgs> comparand;
                do
                {
                    comparand = eventHandler;
                    EventHandler<THSEventArgs> updated = (EventHandler<THSEventArgs>)Delegate.Remove(comparand, value);
                    eventHandler = global::System.Threading.Interlocked.CompareExchange<EventHandler<THSEventArgs>>(ref _ReadTHSValue, updated, comparand);
                }
                while (eventHandler != comparand);
            }
        }
        internal void OnReadTHSValue(THSEventArgs e)
        {
            // Handlers run synchronously on the calling thread. An exception from one handler
            // stops the later handlers in the invocation list, and it is reported through
            // EventSubscriber.ReportUnhandled rather than thrown to the caller.
            try
            {
                EventHandler<THSEventArgs> readTHSValue = _ReadTHSValue;
                if (readTHSValue != null)
                {
                    readTHSValue(this, e);
                }
            }
            catch (Exception ex)
            {
                EventSubscriber.ReportUnhandled(new UnhandledEventExceptionEventArgs(this, e, ex));
            }
        }

        /// <summary>
        /// 获取周期性任务所执行的流量统计数据。
        /// </summary>
        /// <param name="communicationClient"><see cref="Ptl.Device.Communication.ICommunicationClient"/>。</param>
        /// <returns>周期性任务所执行的流量统计数据。</returns>
        internal override CommunicationStatistics ProcessCommands(ICommunicationClient communicationClient)
        {
            if (communicationClient == null)
            {
                throw new ArgumentNullException("communicationClient");
            }
            // Lock commands and heartbeats are queued on the base device.
            base.ProcessCommands(communicationClient);

            // ret covers only the deferred command below; whatever base.ProcessCommands returned
            // is not merged into it.
            CommunicationStatistics ret = null;

            //
            // 串行访问
            //
            lock (this.GetStatisticsLock())
            {
                //
                // 执行命令
                //
                if (ret == null)
                {
                    // ret is always assigned here, so this method never returns null.
                    ret = new CommunicationStatistics();
                }
                PtlCommand command = null;
                lock (this.GetSyncRoot())
                {
                    // The head command is taken only when ret has counted no traffic; at most one
                    // deferred command runs per call.
                    if (ret == null || ret.TotalCount == 0)
                    {
                        if (GetDeferredCommands().Count > 0)
                        {
                            command = GetDeferredCommands()[0];
                        }
                    }
                }
                if (command != null)
                {
                    if (ret == null)
                    {
                        ret = new CommunicationStatistics();
                    }
                    // Executed outside the sync root, so other threads can queue commands while
                    // the device is addressed; the statistics lock still keeps calls to
                    // ProcessCommands one at a time.
                    ExecutionResult response = command.Execute(this, communicationClient);
                    ret.Merge(response.GetStatistics());
                    if (response.GetSuccess())
                    {
                        lock (this.GetSyncRoot())
                        {
                            // Removed by reference rather than at index 0 because the list may
                            // have changed while the command ran; on failure the command stays at
                            // the head and is retried on the next call.
                            GetDeferredCommands().Remove(command);
                        }
                    }
                }

            } //end of 串行访问

            return ret;
        }
    }
}
