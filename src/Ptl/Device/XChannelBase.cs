/*
 * Abstract base for one channel that owns a set of RS485 buses and a broadcast client supplied by
 * derived classes. Derived classes implement starting and stopping the unicast queues. The base
 * creates the Broadcaster lazily and, on disposal, stops the channel's queues, then each bus's
 * queue, and finally drops the buses.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Ptl.Device.Communication;

namespace Ptl.Device
{
    /// <summary>
    /// 管理数据单一PTL分拣通道的抽象类。
    /// 
    /// 以串口通道为例，串口通道可以访问其下的所有IO-Link BUS，而IO-Link BUS
    /// 则可以访问自身连接的所有XPD设备。
    /// 因此，将访问单一串口设备的类型称为通道（管理数据单一PTL分拣通道）。
    /// </summary>
    /// <remarks>
    /// 如果用户解决方案中存在用于执行变更3个LED显示器亮度等操作，可以继续定义新的方法，具体查看演示程序。
    /// </remarks>
    [Serializable]
    public abstract class XChannelBase : IDisposable
    {
        /// <summary>
        /// Not serialized, so a deserialized channel starts with a null Tag.
        /// </summary>
        [NonSerialized]
        private object tag;
        /// <summary>
        /// 与当前数据单元关联的对象
        /// </summary>
        [SoapIgnore]
        [XmlIgnore]
        public object Tag
        {
            get { return this.tag; }
            set { this.tag = value; }
        }

        private string remarks;
        /// <summary>
        /// 在使用该实例时要保留与其一起的非机器用途的备注文字
        /// </summary>
        public string Remarks
        {
            get { return this.remarks; }
            set { this.remarks = value; }
        }

        /// <summary>
        /// 在当前总线执行单播命令队列后的沉睡时间（单位：毫秒），非正数（不大于0）表示不沉睡。该值仅在调用'StartUnicastCommandQueue'方法期间有效，
        /// 为避免孤立线程导致进程无法退出，在退出进程前应调用'StopUnicastCommandQueue'方法以结束单播通信及其相关线程。
        /// </summary>
        public int ThrottleSleepMilliseconds { get; protected set; }

        /// <summary>
        /// The setter keeps this non-null; it becomes null only at the end of Dispose.
        /// </summary>
        private RS485BusCollection buses;

        /// <summary>
        /// 当前通道使用的RS485总线集合；该值在该实例初始化时被初始化。
        /// </summary>
        public RS485BusCollection Buses
        {
            get { return this.buses; }
            protected set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                this.buses = value;
            }
        }
        /// <summary>
        /// 当前通道使用的广播通信通道；该值在该实例初始化时被初始化。
        /// </summary>
        public abstract ICommunicationClient BroadcastCommunicationClient { get; }

        [NonSerialized]
        private Broadcaster broadcaster;
        /// <summary>
        /// 当前通道用于广播的<seealso cref="Broadcaster"/>实例。
        /// 该实例在需要时被自动初始化。
        /// 广播模式是广播命令队列而单播模式是单播单个命令。
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual Broadcaster Broadcaster
        {
            get
            {
                // Double-checked locking: the outer test avoids taking the lock once the instance
                // exists, and the inner test stops two threads from each creating a Broadcaster.
                if (this.broadcaster == null)
                {
                    lock (this.broadcasterLocker)
                    {
                        if (this.broadcaster == null)
                            this.broadcaster = new Broadcaster(this.BroadcastCommunicationClient);
                    }
                }
                return this.broadcaster;
            }
        }
        private object broadcasterLocker = new object();

        /// <summary>
        /// 启动指定通信设备的数据采集、命令执行。
        /// </summary>
        public abstract void StartUnicastCommandQueue();

        /// <summary>
        /// 终止当前通道的所有通信设备的数据采集、命令执行。
        /// </summary>
        public void StopUnicastCommandQueue()
        {
            // Does not wait for worker threads to finish.
            this.StopUnicastCommandQueue(false);
        }

        /// <summary>
        /// 终止当前通道的所有通信设备的数据采集、命令执行。
        /// </summary>
        /// <param name="waitExecuteThreadQuit">是否等待工作线程完成执行。</param>
        public abstract void StopUnicastCommandQueue(bool waitExecuteThreadQuit);

        /// <summary>
        /// 执行与当前实例关联的非托管资源的释放、释放或重置操作。
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Stops a finalizer declared in a derived class from running again after an explicit
            // Dispose.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 释放该实例
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Called even when disposing is false. It calls the derived class's override, which
            // reaches the buses, so a second Dispose, after the buses are gone, skips it.
            if (this.buses != null)
                this.StopUnicastCommandQueue();

            // Managed references are cleared only on the explicit Dispose path.
            if (disposing)
            {
                this.tag = null;
                this.remarks = null;
                this.broadcasterLocker = null;
                this.broadcaster = null;
            }

            // Each bus is stopped again on its own. Setting buses to null afterwards makes a
            // second Dispose skip both the channel-level stop and this loop.
            if (this.buses != null)
            {
                foreach (RS485Bus bus in this.buses)
                {
                    // Detaches the bus's events and clears its executor and client. A bus that is
                    // already stopped only repeats the detach.
                    bus.StopUnicastCommandQueue();
                }
                this.buses = null;
            }
        }
    }
}
