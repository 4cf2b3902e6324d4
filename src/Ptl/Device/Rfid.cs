/*
 * Drives an RFID device through a deferred command list. Public methods first clamp the requested
 * channel range for the V1 and T2 minor types. They then build read, settings, EPC, channel-text
 * and length commands under the sync root, appending reads and inserting every other command at
 * the head. ProcessCommands runs the base processing and then executes at most one head command.
 * It removes that command on success and re-appends enabled reads, so reads repeat until
 * ClearCommand disables and removes them.
 */
using Commands;
using Execution;
using Ptl.Device.Communication;
using RfidCommands;
using RfidModeCommands;
using RfidLengthCommands;
using RfidReadCommands;
using System;
using System.Collections.Generic;
using System.Text;
using TextCommands;
using ValueCommands;

namespace Ptl.Device
{
    /// <summary>
    /// 代表 Rfid。
    /// </summary>
    [Serializable]
    public class Rfid : PtlDevice
    {
        private PtlRfidType _minorType;
        private EventHandler<RfidReadEventargs> _readed;
        private EventHandler<ReadHRDLengthArgs> _readHRDLengthFinish;
        /// <summary>
        /// Static and specific to Rfid, separate from the PtlTHS field of the same name.
        /// </summary>
        private static Encoding _surfaceTextEncoding;
        /// <summary>  
        /// 获取或设置 <see cref="Ptl.Device.PtlRfidType"/>。
        /// </summary>
        /// <value><see cref="Ptl.Device.PtlRfidType"/>。</value>
        public PtlRfidType MinorType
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
        /// Same lazy default as PtlTHS: Big5 if GetEncoding can supply it, otherwise UTF-8; null
        /// assignments are rejected.
        /// </summary>
        public static Encoding SurfaceTextEncoding
        {
            get
            {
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
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                _surfaceTextEncoding = value;
            }
        }
        /// <summary>  
        /// 初始化 <see cref="Ptl.Device.Rfid"/> 类的新实例。
        /// </summary>
        public Rfid()
        {
            MajorType = PtlDeviceType.PtlRfid;
        }
        /// <summary>
        /// T2 start channel: values 1 to 32 pass through; 0, or 33 and above, become 1.
        /// </summary>
        private byte CorrectT2StartChannel(byte channel)
        {
            byte startChannel = 1;
            if (channel > 0 && channel < 33)
            {
                startChannel = channel;
            }
            return startChannel;
        }
        /// <summary>
        /// V1 start channel: values 1 to 12 pass through; anything else becomes 1.
        /// </summary>
        private byte CorrectV1StartChannel(byte channel)
        {
            byte startChannel = 1;
            if (channel > 0 && channel < 13)
            {
                startChannel = channel;
            }
            return startChannel;
        }
        /// <summary>
        /// Keeps numbers when channel + numbers is from 1 to 33, otherwise returns 1. The byte sum
        /// is computed as int, so 200 + 100 gives 300 and falls back to 1 instead of wrapping.
        /// Example: start 30 with numbers 3 gives 33 and is kept; numbers 4 gives 34 and becomes 1.
        /// A count of 0 is kept whenever the start is at least 1.
        /// </summary>
        private byte CorrectT2ChannelNumbers(byte channel, byte numbers)
        {
            byte channelNumbers = 1;
            if (channel + numbers > 0 && channel + numbers < 34)
            {
                channelNumbers = numbers;
            }
            return channelNumbers;
        }
        /// <summary>
        /// V1 variant: the sum must be from 1 to 13. Start 10 with count 3 gives 13 and is kept;
        /// count 4 gives 14 and becomes 1.
        /// </summary>
        private byte CorrectV1ChannelNumbers(byte startChannel, byte channelNumbers)
        {
            byte channel = 1;
            if (startChannel + channelNumbers > 0 && startChannel + channelNumbers < 14)
            {
                channel = channelNumbers;
            }
            return channel;
        }
        /// <summary>
        /// 从 <see cref="Ptl.Device.Rfid"/> 读取状态。
        /// </summary>
        /// <param name="isCollect">是否Collect模式。</param>
        /// <param name="startChannel">起始通道。1 - 32。</param>
        /// <param name="channelNumbers">读取RFID的通道数。1 - 32。</param>
        public void Read(bool isCollect = false, Byte startChannel = 1, byte channelNumbers = 1)
        {
            // The start is corrected before the count because the count check uses the corrected
            // start. Minor types other than V1 and T2 keep the caller's values unchanged.
            if (MinorType == PtlRfidType.V1)
            {
                startChannel = CorrectV1StartChannel(startChannel);
                channelNumbers = CorrectV1ChannelNumbers(startChannel, channelNumbers);
            }
            else if (MinorType == PtlRfidType.T2)
            {
                startChannel = CorrectT2StartChannel(startChannel);
                channelNumbers = CorrectT2ChannelNumbers(startChannel, channelNumbers);
            }

            RfidReadCommand command = null;

            RemoveHeartbeat();

            // Looks for a queued read with the same start and count. With no match a new read is
            // appended, and an enabled match means nothing is added. isCollect is not part of the
            // match, so a call that differs only in isCollect is absorbed by the existing command.
            lock (this.GetSyncRoot())
            {
                foreach (PtlCommand item in this.GetDeferredCommands())
                {
                    if (item is RfidReadCommand)
                    {
                        RfidReadCommand find = (RfidReadCommand)item;
                        if (find.BlockStart == startChannel && find.BlockCount == channelNumbers)
                        {
                            command = (RfidReadCommand)item;
                            break;
                        }
                    }
                }
                // A matching command that is disabled does not block the request; a fresh read is
                // appended alongside it.
                if (command != null)
                {
                    if (!command.IsEnabled)
                    {
                        RfidReadCommand c = new RfidReadCommand(isCollect, startChannel, channelNumbers);
                        c.TagType = this.MinorType;
                        this.GetDeferredCommands().Add(c);
                    }
                }
                else
                {
                    RfidReadCommand c = new RfidReadCommand(isCollect, startChannel, channelNumbers);
                    c.TagType = this.MinorType;
                    this.GetDeferredCommands().Add(c);
                }
            }
        }
        /// <summary>
        /// 清除指定通道的 RFID 反馈信息。
        /// </summary>
        public void ClearChannel(byte startChannel, byte channelNumbers)
        {
            // After clamping, channelNumbers is the value passed to SetEndChannel.
            if (MinorType == PtlRfidType.T2)
            {
                startChannel = CorrectT2StartChannel(startChannel);
                channelNumbers = CorrectT2ChannelNumbers(startChannel, channelNumbers);
            }
            else if (MinorType == PtlRfidType.V1)
            {
                startChannel = CorrectV1StartChannel(startChannel);
                channelNumbers = CorrectV1ChannelNumbers(startChannel, channelNumbers);
            }

            // Inserted at the head so that it runs before any queued or repeating reads.
            var command = new RfidSettingsCommand();
            command.SetStartChannel(startChannel);
            command.SetEndChannel(channelNumbers);
            RemoveHeartbeat();
            lock (this.GetSyncRoot())
            {
                this.GetDeferredCommands().Insert(0, command);
            }
        }
        /// <summary>
        /// 取消指定通道的读命令，以防止通道繁忙。
        /// </summary>
        public void ClearCommand(Byte startChannel = 1, byte channelNumbers = 1)
        {
            // Matches the exact start and count given, without the clamping that Read applies, so
            // the arguments must equal the values Read stored; only the first match is removed.
            RfidReadCommand command = null;

            lock (this.GetSyncRoot())
            {
                foreach (PtlCommand item in this.GetDeferredCommands())
                {
                    if (item is RfidReadCommand)
                    {
                        RfidReadCommand find = (RfidReadCommand)item;
                        if (find.BlockStart == startChannel && find.BlockCount == channelNumbers)
                        {
                            command = (RfidReadCommand)item;
                            break;
                        }
                    }
                }
                if (command != null)
                {
                    // The command is disabled as well as removed. ProcessCommands re-appends only
                    // enabled reads, so a read that is executing right now is not brought back.
                    command.IsEnabled = false;
                    this.GetDeferredCommands().Remove(command);
                }
            }
        }
        /// <summary>  
        /// 对 <see cref="Ptl.Device.Rfid"/> 进行初始化。
        /// </summary>
        public override void Initialize()
        {
            // Clears pending commands and resets traffic counters; base.Initialize is not called.
            ClearCommandQueue();
            ResetCommunicationStatistics();
        }
        /// <summary>  
        /// 刷新 <see cref="Ptl.Device.Rfid"/>。 
        /// </summary>
        public override void Refresh()
        {

        }
        public event EventHandler<RfidReadEventargs> Readed
        {
            add
            {
                // Same compare-and-retry subscription loop as the other events.
                EventHandler<RfidReadEventargs> eventHandler = _readed;
                EventHandler<RfidReadEventargs> comparand;
                do
                {
                    comparand = eventHandler;
                    EventHandler<RfidReadEventargs> updated = (EventHandler<RfidReadEventargs>)Delegate.Combine(comparand, value);
                    eventHandler = global::System.Threading.Interlocked.CompareExchange<EventHandler<RfidReadEventargs>>(ref _readed, updated, comparand);
                }
                while (eventHandler != comparand);
            }
            remove
            {
                EventHandler<RfidReadEventargs> eventHandler = _readed;
                EventHandler<RfidReadEventargs> comparand;
                do
                {
                    comparand = eventHandler;
                    EventHandler<RfidReadEventargs> updated = (EventHandler<RfidReadEventargs>)Delegate.Remove(comparand, value);
                    eventHandler = global::System.Threading.Interlocked.CompareExchange<EventHandler<RfidReadEventargs>>(ref _readed, updated, comparand);
                }
                while (eventHandler != comparand);
            }
        }
        internal void OnReaded(RfidReadEventargs e)
        {
            // Handler exceptions are not caught.
            EventHandler<RfidReadEventargs> handler = _readed;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        public event EventHandler<ReadHRDLengthArgs> ReadHRDLengthFinish
        {
            add
            {
                EventHandler<ReadHRDLengthArgs> eventHandler = _readHRDLengthFinish;
                EventHandler<ReadHRDLengthArgs> comparand;
                do
                {
                    comparand = eventHandler;
                    EventHandler<ReadHRDLengthArgs> updated = (EventHandler<ReadHRDLengthArgs>)Delegate.Combine(comparand, value);
                    eventHandler = global::System.Threading.Interlocked.CompareExchange<EventHandler<ReadHRDLengthArgs>>(ref _readHRDLengthFinish, updated, comparand);
                }
                while (eventHandler != comparand);
            }
            remove
            {
                EventHandler<ReadHRDLengthArgs> eventHandler = _readHRDLengthFinish;
                EventHandler<ReadHRDLengthArgs> comparand;
                do
                {
                    comparand = eventHandler;
                    EventHandler<ReadHRDLengthArgs> updated = (EventHandler<ReadHRDLengthArgs>)Delegate.Remove(comparand, value);
                    eventHandler = global::System.Threading.Interlocked.CompareExchange<EventHandler<ReadHRDLengthArgs>>(ref _readHRDLengthFinish, updated, comparand);
                }
                while (eventHandler != comparand);
            }
        }
        /// <summary>
        /// As in OnReaded, exceptions from handlers propagate to whoever calls this method.
        /// </summary>
        internal void OnReadHRDLengthFinish(ReadHRDLengthArgs e)
        {
            EventHandler<ReadHRDLengthArgs> handler = _readHRDLengthFinish;
            if (handler != null)
            {
                handler(this, e);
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

            // Stays null when the base call returns null and no deferred command runs, so callers
            // must accept a null result.
            CommunicationStatistics ret = null;

            //
            // 串行访问
            //
            lock (this.GetStatisticsLock())
            {
                // processing heartbeat
                CommunicationStatistics heartbeatStatistics = base.ProcessCommands(communicationClient);
                // Heartbeat traffic from the base device is folded into the returned statistics.
                if (heartbeatStatistics != null)
                {
                    if (ret == null)
                    {
                        ret = new CommunicationStatistics();
                    }
                    ret.Merge(heartbeatStatistics);
                }

                //
                // 执行命令
                //
                PtlCommand command = null;
                lock (this.GetSyncRoot())
                {
                    // A deferred command is taken only if the base call produced no traffic in
                    // this cycle. Example: heartbeat statistics with TotalCount 2 make ret
                    // non-empty, so the queue waits for the next call.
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
                    // Executed outside the sync root, so other threads can still enqueue while the
                    // device is addressed.
                    ExecutionResult response = command.Execute(this, communicationClient);
                    ret.Merge(response.GetStatistics());
                    if (response.GetSuccess())
                    {
                        lock (this.GetSyncRoot())
                        {
                            // Removed by reference because ClearChannel and the write methods may
                            // insert at index 0 while the command runs, which shifts its position.
                            GetDeferredCommands().Remove(command);
                            // Collect 模式的读命令重新排到队列末尾，以便持续读取
                            if (command is RfidReadCommand && (command as RfidReadCommand).IsEnabled)
                            {
                                // IsEnabled is checked under the sync root after execution, so a
                                // read that ClearCommand disabled meanwhile is not re-appended.
                                GetDeferredCommands().Add(command);
                            }
                        }
                    }
                }

            } //end of 串行访问

            // Null only when neither the heartbeat nor a deferred command produced statistics.
            return ret;
        }

        /// <summary>
        /// 向 <see cref="Ptl.Device.Rfid"/> 写入RFID天线EPC数据。
        /// </summary>
        /// <param name="epc"><see cref="System.String"/>。</param>
        public void WriteRfidEPC(string epc)
        {
            // Only T2 devices accept EPC writes; for any other minor type the call does nothing.
            if (MinorType == PtlRfidType.T2)
            {
                PtlCommand c = new ValueCommand(epc);
                RemoveHeartbeat();
                lock (this.GetSyncRoot())
                {
                    this.GetDeferredCommands().Insert(0, c);
                }
            }
        }
        /// <summary>
        /// 向 <see cref="Ptl.Device.Rfid"/> 写入RFID天线通道数据
        /// </summary>
        /// <param name="channel"><see cref="System.String"/>。</param>
        public void WriteRfidChannel(string channel)
        {
            // No minor-type check here; the text command goes to the head of the queue for every
            // device type.
            PtlCommand c = new TextCommand(channel);
            RemoveHeartbeat();
            lock (this.GetSyncRoot())
            {
                this.GetDeferredCommands().Insert(0, c);
            }
        }
        /// <summary>
        /// 向 <see cref="Ptl.Device.Rfid"/> 读取Rfid固件数据长度。
        /// </summary>
        public void ReadHRDLength()
        {
            // Inserted at the head, ahead of any repeating reads.
            ReadRfidLengthCommand command = new ReadRfidLengthCommand();
            RemoveHeartbeat();
            lock (this.GetSyncRoot())
            {
                this.GetDeferredCommands().Insert(0, command);
            }
        }
        /// <summary>
        /// 向 <see cref="Ptl.Device.Rfid"/> 写入Rfid固件数据长度。
        /// </summary>
        /// <param name="length"><see cref="System.Byte"/>。</param>
        public void WriteHRDLength(byte length)
        {
            // The length is wrapped in an RfidModeCommand and inserted at the head of the queue.
            PtlCommand c = new RfidModeCommand(length);
            RemoveHeartbeat();
            lock (this.GetSyncRoot())
            {
                this.GetDeferredCommands().Insert(0, c);
            }
        }
    }
}
