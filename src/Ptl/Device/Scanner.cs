/*
 * Treats a scanner as an IOPort whose command list carries a scanner read operation while
 * EnableCollect is true and has it removed while it is false. Clear queues a clear command built
 * for the owner's major device type, after first removing the owner's heartbeat.
 * GetCommunicationStatistics is the per-pass step: it runs the base port's work, brings the read
 * operation in line with EnableCollect, and, when the base did no communication, executes the
 * first queued command and removes it on success. Both events are raised through EventDispatcher.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ClearScannerCommands;
using Commands;
using DeviceTypeSettingProtocols;
using EventDispatch;
using Execution;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Command;
using ScannerOperations;

namespace Ptl.Device
{
    /// <summary>
    /// 扫描枪数据采集器。
    /// </summary>
    [Serializable]
    public class Scanner : IOPort
    {
        /// <summary>
        /// Defaults to false, so no read operation is queued until a caller turns collection on.
        /// </summary>
        private bool enableCollect = false;
        /// <summary>
        /// 采集状态是否打开；缺省值为false，关闭。
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        public virtual bool EnableCollect
        {
            get { return this.enableCollect; }
            set
            {
                // Assigning the current value changes nothing and raises no event.
                if (this.enableCollect != value)
                {
                    this.enableCollect = value;

                    this.OnEnableCollectChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// EnableCollect属性值改变后激发。
        /// </summary>
        [field: NonSerialized]
        public event EventHandler EnableCollectChanged;
        /// <summary>
        /// 激发EnableCollectChanged事件。
        /// </summary>
        protected virtual void OnEnableCollectChanged(EventArgs e)
        {
            EventHandler handler = this.EnableCollectChanged;
            if (handler != null)
                EventDispatcher.Instance().RaiseEvent(handler, this, e);
        }

        /// <summary>
        /// 扫描器扫描完条码后激发。
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<ScannedBarcodeEventArgs> ScannedBarcode;
        /// <summary>
        /// 激发ScannedBarcode事件。
        /// </summary>
        protected virtual void OnScannedBarcode(ScannedBarcodeEventArgs e)
        {
            EventHandler<ScannedBarcodeEventArgs> handler = this.ScannedBarcode;
            if (handler != null)
                EventDispatcher.Instance().RaiseGenericEvent<ScannedBarcodeEventArgs>(handler, this, e);
        }
        /// <summary>
        /// Gives other code in the assembly a way to raise ScannedBarcode, since OnScannedBarcode
        /// is protected.
        /// </summary>
        internal void RaiseScannedBarcode(ScannedBarcodeEventArgs e)
        {
            this.OnScannedBarcode(e);
        }

        /// <summary>
        /// 初始化扫描枪的状态。
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // After the base initialization, a clear command is queued. It is sent on a later
            // communication pass.
            this.Clear();
        }

        /// <summary>
        /// 清除扫描枪的状态。
        /// </summary>
        public virtual void Clear()
        {
            var protocol = new DeviceTypeSettingProtocol();
            // Reads Owner, so the scanner must already belong to an owner when Clear or Initialize
            // is called.
            protocol.DeviceType = this.Owner.MajorType;

            var clearCommand = new ClearScannerCommand(protocol);

            // The owner's heartbeat is removed before a command is queued, the same step
            // GetCommunicationStatistics takes before adding a read operation.
            this.Owner.RemoveHeartbeat();
            // GetSyncRoot guards the command list, which GetCommunicationStatistics also changes
            // from the executing thread.
            lock (this.GetSyncRoot())
            {
                this.GetCommands().Add(clearCommand);
            }
        }

        internal override CommunicationStatistics GetCommunicationStatistics(ICommunicationClient communicationClient)
        {
            if (communicationClient == null)
                throw new ArgumentNullException("communicationClient");

            // Stays null when nothing communicated, so callers get null rather than an empty
            // statistics object.
            CommunicationStatistics statistics = null;

            //互锁
            lock (this.GetStateLock())
            {
                // The base port does its work first, and its result decides below whether this
                // scanner may run its own command.
                var s = base.GetCommunicationStatistics(communicationClient);
                if (s != null)
                {
                    if (statistics == null)
                        statistics = new CommunicationStatistics();
                    statistics.Merge(s);
                }

                PtlCommand cmd = null;

                lock (this.GetSyncRoot())
                {
                    if (this.EnableCollect)
                    {
                        // Looks for an existing read operation so that repeated passes with
                        // collection on never queue a second one.
                        var hasStartCollectionCommand = false;
                        for (var i = this.GetCommands().Count - 1; i >= 0; i--)
                        {
                            if (this.GetCommands()[i] is ScannerReadOperation)
                            {
                                hasStartCollectionCommand = true;
                                break;
                            }
                        }

                        if (!hasStartCollectionCommand)
                        {
                            var c = new ScannerReadOperation();

                            this.Owner.RemoveHeartbeat();
                            this.GetCommands().Add(c);
                        }
                    }
                    else
                    {
                        // Walks backwards so that RemoveAt does not shift items that have not been
                        // checked yet; every read operation is removed.
                        for (var i = this.GetCommands().Count - 1; i >= 0; i--)
                        {
                            if (this.GetCommands()[i] is ScannerReadOperation)
                            {
                                this.GetCommands().RemoveAt(i);
                            }
                        }
                    }
                }

                lock (this.GetSyncRoot())
                {
                    // Runs its own command only when the base did no communication (null or
                    // TotalCount 0). If the base sent 3 frames, TotalCount is 3 and this pass
                    // skips the scanner's command.
                    if (statistics == null || statistics.TotalCount == 0L)
                    {
                        if (this.GetCommands().Count > 0)
                            cmd = this.GetCommands()[0];//取Commands第一个
                    }
                }

                if (cmd != null)
                {
                    if (statistics == null)
                        statistics = new CommunicationStatistics();

                    //执行命令，合并统计
                    ExecutionResult e = cmd.Execute(this, communicationClient);
                    statistics.Merge(e.GetStatistics());

                    // On failure the command stays at the head and is retried next pass. A
                    // successful read operation is removed and re-added on the next pass while
                    // collection is still on.
                    if (e.GetSuccess())
                    {
                        //从commands集合删除该cmd
                        lock (this.GetSyncRoot())
                        {
                            this.GetCommands().Remove(cmd);
                        }
                    }
                }
            }

            return statistics;
        }
    }
}
