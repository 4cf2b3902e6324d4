/*
 * Base for devices that combine an optional scanner, a collection of input ports and a collection
 * of lighthouses. CommandCount, ClearCommandQueue, Initialize, Refresh and ProcessCommands each
 * run the base device's version first, then the scanner's, then each input port's, then each
 * lighthouse's. The collection and scanner setters set each child's Owner to this instance, which
 * child commands use to read the device type. ProcessCommands stops handing work to further
 * children once any failure has been counted.
 */
using System;
using System.Xml.Serialization;
using Ptl.Device.Communication;

namespace Ptl.Device
{
    /// <summary>
    /// 提供功能独立的呼吸灯以及应用层获取按钮信号的能力抽象。
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(PtlXIOPort))]
    [XmlInclude(typeof(PtlIBS))]
    [XmlInclude(typeof(PtlIOPortWith600U))]
    [SoapInclude(typeof(PtlXIOPort))]
    [SoapInclude(typeof(PtlIBS))]
    [SoapInclude(typeof(PtlIOPortWith600U))]
    public abstract class PtlIOPort : PtlDevice
    {
        /// <summary>
        /// Start empty and non-null, so the cascading loops work before a derived class assigns
        /// sized collections.
        /// </summary>
        private IOPortCollection<InputPort> inputPorts = new IOPortCollection<InputPort>();
        private IOPortCollection<Lighthouse> lighthouses = new IOPortCollection<Lighthouse>();
        /// <summary>
        /// May stay null; every use checks for that first.
        /// </summary>
        private Scanner scanner;

        #region 构造函数
        /// <summary>
        /// 初始化 <see cref="PtlIOPort"/> 的新实例。
        /// </summary>
        protected PtlIOPort()
        {
            // 在派生类中实现初始化
        } 
        #endregion

        #region 公共属性
        /// <summary>
        /// 获取扫描器对象。
        /// </summary>
        /// <value>一个包含扫描器信息的 <see cref="Scanner"/>。</value>
        public Scanner Scanner
        {
            get { return scanner; }
            set 
            {
                // Null is accepted and detaches the scanner; a non-null scanner is adopted by
                // setting its Owner, while the previous scanner's Owner is left as it was.
                scanner = value;
                if (scanner != null)
                {
                    scanner.Owner = this;
                }
            }
        }

        /// <summary>
        /// 获取一个集合，它表示此 <see cref="PtlIOPort"/> 的数字输入端口。
        /// </summary>
        /// <value>一个 <see cref="IOPortCollection{InputPort}"/>，它表示此 <see cref="PtlIOPort"/> 的数字输入端口。</value>
        /// <exception cref="ArgumentNullException"><paramref name="value"/> 参数为 <c>null</c>。</exception>
        public IOPortCollection<InputPort> InputPorts
        {
            get { return inputPorts; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                inputPorts = value;
                // Every port in the assigned collection is given this device as its owner, even if
                // it was created for another one.
                foreach (InputPort ioPort in this.inputPorts)
                {
                    ioPort.Owner = this;
                }
            }
        }

        /// <summary>
        /// 获取一个集合，它表示此 <see cref="PtlIOPort"/> 的数字输出端口。
        /// </summary>
        /// <value>一个 <see cref="IOPortCollection{Lighthouse}"/>，它表示此 <see cref="PtlIOPort"/> 的数字输出端口。</value>
        /// <exception cref="ArgumentNullException"><paramref name="value"/> 参数为 <c>null</c>。</exception>
        public IOPortCollection<Lighthouse> Lighthouses
        {
            get { return lighthouses; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                lighthouses = value;
                // Same adoption as InputPorts, so each lighthouse's commands use this device's
                // type.
                foreach (Lighthouse ioPort in this.lighthouses)
                {
                    ioPort.Owner = this;
                }
            }
        }
        #endregion

        /// <summary>
        /// 获取命令发送队列中包含命令的数量。
        /// </summary>
        public override int CommandCount
        {
            get
            {
                // Adds the device's own queue to each child's, e.g. 1 own command, 2 on the
                // scanner and 1 on each of 3 lights gives 6.
                int count = base.CommandCount;

                if (scanner != null)
                {
                    count += scanner.CommandCount;
                }

                foreach (InputPort inputPort in inputPorts)
                {
                    count += inputPort.CommandCount;
                }

                foreach (Lighthouse lighthouse in lighthouses)
                {
                    count += lighthouse.CommandCount;
                }

                return count;
            }
        }

        /// <summary>
        /// 清除当前设备的未发送的命令队列缓冲区中的命令。
        /// </summary>
        public override void ClearCommandQueue()
        {
            // Lighthouse queues are emptied as well, including any Refresh resend waiting at their
            // heads.
            base.ClearCommandQueue();

            if (scanner != null)
            {
                scanner.ClearCommandQueue();
            }

            foreach (InputPort inputPort in inputPorts)
            {
                inputPort.ClearCommandQueue();
            }

            foreach (Lighthouse lighthouse in lighthouses)
            {
                lighthouse.ClearCommandQueue();
            }
        }

        /// <summary>
        /// 将设备恢复到出厂状态。
        /// </summary>
        public override void Initialize()
        {
            // Each lighthouse's Initialize also queues an off command, so CommandCount rises after
            // this call.
            base.Initialize();

            if (scanner != null)
            {
                scanner.Initialize();
            }

            foreach (InputPort inputPort in inputPorts)
            {
                inputPort.Initialize();
            }

            foreach (Lighthouse lighthouse in lighthouses)
            {
                lighthouse.Initialize();
            }
        }

        /// <summary>
        /// 刷新设备的所有外观信息。
        /// </summary>
        public override void Refresh()
        {
            // Each lighthouse Refresh inserts a resend of its confirmed appearance at the head of
            // its queue.
            base.Refresh();

            if (this.Scanner != null)
            {
                this.Scanner.Refresh();
            }

            foreach (InputPort inputPort in inputPorts)
            {
                inputPort.Refresh();
            }

            foreach (Lighthouse lighthouse in this.Lighthouses)
            {
                lighthouse.Refresh();
            }
        }

        /// <summary>
        /// 对当前设备执行设置操作。
        /// </summary>
        /// <param name="communicationClient">用于发送此操作的相应协议的通讯对象。</param>
        internal override CommunicationStatistics ProcessCommands(ICommunicationClient communicationClient)
        {
            if (communicationClient == null)
            {
                throw new ArgumentNullException("communicationClient");
            }

            CommunicationStatistics statistics = null;

            // The whole pass runs under the statistics lock, so two ProcessCommands calls on this
            // device do not interleave.
            lock (GetStatisticsLock())
            {
                // The device's own commands go first; the children are processed afterwards, and
                // only while no failure has been counted.
                CommunicationStatistics baseStatistics = base.ProcessCommands(communicationClient);
                if (baseStatistics != null)
                {
                    if (statistics == null)
                    {
                        statistics = new CommunicationStatistics();
                    }
                    statistics.Merge(baseStatistics);
                }

                if (scanner != null)
                {
                    // Once TotalFailedCount is above zero, the remaining children are skipped in
                    // this pass and keep their queues; e.g. if the base reports 1 sent and 0
                    // failed, and the scanner then reports 1 failed, no input port or lighthouse
                    // is processed.
                    if (statistics == null || statistics.TotalFailedCount == 0)
                    {
                        CommunicationStatistics scannerStatistics = scanner.GetCommunicationStatistics(communicationClient);
                        if (scannerStatistics != null)
                        {
                            if (statistics == null)
                            {
                                statistics = new CommunicationStatistics();
                            }
                            statistics.Merge(scannerStatistics);
                        }
                    }
                }

                foreach (InputPort inputPort in inputPorts)
                {
                    // Checked again before each port, so a failure on one port stops the ports
                    // after it.
                    if (statistics == null || statistics.TotalFailedCount == 0)
                    {
                        CommunicationStatistics inputPortStatistics = inputPort.GetCommunicationStatistics(communicationClient);
                        if (inputPortStatistics != null)
                        {
                            if (statistics == null)
                            {
                                statistics = new CommunicationStatistics();
                            }
                            statistics.Merge(inputPortStatistics);
                        }
                    }
                }

                foreach (Lighthouse lighthouse in lighthouses)
                {
                    if (statistics == null || statistics.TotalFailedCount == 0)
                    {
                        // Each lighthouse sends at most one command per pass, and only if its own
                        // base statistics show no traffic.
                        CommunicationStatistics lighthouseStatistics = lighthouse.GetCommunicationStatistics(communicationClient);
                        if (lighthouseStatistics != null)
                        {
                            if (statistics == null)
                            {
                                statistics = new CommunicationStatistics();
                            }
                            statistics.Merge(lighthouseStatistics);
                        }
                    }
                }
            }

            // Null when neither the device nor any child produced statistics; otherwise the merged
            // total.
            return statistics;
        }
    }
}
