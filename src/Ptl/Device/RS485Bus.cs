/*
 * Represents one numbered RS485 bus that holds a collection of PTL devices and, once started, a
 * unicast communication client plus a command queue executor built around the bus.
 * StartUnicastCommandQueue stores the client, creates the executor, subscribes to client and
 * device events, and then starts the executor. StopCommandQueueExecutor and
 * StartommandQueueExecutor pause and resume that same executor, while StopUnicastCommandQueue
 * discards both the executor and the client. Multicast display and clear requests are handed to
 * the executor, so they need a started queue. Client and device events are re-raised through
 * EventDispatcher and logged, with connection errors logged at most once per minute.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Threading;
using MulticastControl;
using EventDispatch;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Command;
using Ptl.Device.Log;
using Ptl.Device.Properties;

namespace Ptl.Device
{
    /// <summary>
    /// An RS485 bus, with a sequence unique number 'Index'.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("DevicesCount = {Devices.Count}")]
    public class RS485Bus : IXmlSerializable
    {
        /// <summary>
        /// Set only by the constructor and by ReadXml, and cast to RS485BusName for BusName.
        /// </summary>
        private byte index;
        /// <summary>
        /// ReadXml replaces this with a newly deserialized collection; the attach and detach loops
        /// walk whichever collection is current at the time of the call.
        /// </summary>
        private PtlDeviceCollection devices = new PtlDeviceCollection();

        /// <summary>
        /// Minimum gap between two logged connection errors. Errors inside the gap still raise
        /// CommunicationClientConnectionError but write no log entry.
        /// </summary>
        private readonly TimeSpan ReportCommunicationExceptionInterval = TimeSpan.FromMinutes(1);
        /// <summary>
        /// 上次上报通用通信异常信息的时间。
        /// </summary>
        private DateTime lastReportCommunicationExceptionTime = DateTime.MinValue;

        /// <summary>
        /// Set by StartUnicastCommandQueue and cleared by StopUnicastCommandQueue(bool). The event
        /// handlers below read its Name, so they depend on it being set while they are subscribed.
        /// </summary>
        [NonSerialized]
        private ICommunicationClient unicastCommunicationClient;

        /// <summary>
        /// Holds devices that have reported InError == false at least once. A device's first false
        /// report only adds it here, and each later false report queues a Refresh. Entries are
        /// added but never removed in this class.
        /// </summary>
        [NonSerialized]
        private readonly List<PtlDevice> deviceInErrorResolvedList = new List<PtlDevice>();

        /// <summary>
        /// Created with this bus by StartUnicastCommandQueue and null before that and after
        /// StopUnicastCommandQueue(bool). While it is null the multicast methods throw
        /// InvalidOperationException and StartommandQueueExecutor does nothing.
        /// </summary>
        [NonSerialized]
        private CommandQueueExecutor unicastCommandQueueExecutor;

        /// <summary>
        /// Initialize instance.
        /// </summary>
        public RS485Bus() : this(0)
        {
        }

        /// <summary>
        /// Initialize instance.
        /// </summary>
        /// <param name="index">Index of RS485 bus.</param>
        public RS485Bus(byte index)
        {
            this.index = index;
        }

        /// <summary>
        /// Index of RS485 bus.
        /// </summary>
        public byte Index
        {
            get { return this.index; }
        }

        /// <summary>
        /// Get the bus' name
        /// </summary>
        public RS485BusName BusName
        {
            // An index that has no named RS485BusName member still casts; ToString then returns
            // the number as digits.
            get { return (RS485BusName)this.index; }
        }

        /// <summary>
        /// 当前RS485总线中的PTL显示设备集合
        /// </summary>
        public PtlDeviceCollection Devices
        {
            get { return this.devices; }
        }

        /// <summary>
        /// 当前总线使用的单播通信通道；该值在调用'StartUnicastCommandQueue'方法后被初始化。
        /// </summary>
        public virtual ICommunicationClient CommunicationClient
        {
            get { return this.unicastCommunicationClient; }
        }

        /// <summary>
        /// 在单播通道已连接状态变化后发生
        /// </summary>
        public event EventHandler CommunicationClientConnectedChanged;
        /// <summary>
        /// 激发CommunicationClientConnectedChanged事件
        /// </summary>
        protected virtual void OnCommunicationClientConnectedChanged(EventArgs e)
        {
            // The delegate is copied to a local so that an unsubscribe on another thread cannot
            // turn it null between the check and the raise.
            EventHandler handler = this.CommunicationClientConnectedChanged;
            if (handler != null)
                EventDispatcher.Instance().RaiseEvent(handler, this, e);
        }

        /// <summary>
        /// 单播通道发生异常后发生
        /// </summary>
        public event EventHandler<ConnectionErrorEventArgs> CommunicationClientConnectionError;
        /// <summary>
        /// 激发CommunicationClientConnectionError事件
        /// </summary>
        protected virtual void OnCommunicationClientConnectionError(ConnectionErrorEventArgs e)
        {
            EventHandler<ConnectionErrorEventArgs> handler = CommunicationClientConnectionError;
            if (handler != null)
                EventDispatcher.Instance().RaiseGenericEvent<ConnectionErrorEventArgs>(handler, this, e);
        }

        /// <summary>
        /// 为指定的单播通信通道利用当前总线中的<seealso cref="PtlDevice"/>实例初始化并启动单播命令队列执行器。
        /// </summary>
        /// <param name="communicationClient">用于单播的通信通道。</param>
        public void StartUnicastCommandQueue(ICommunicationClient communicationClient)
        {
            // Passes a throttle of 0.
            this.StartUnicastCommandQueue(communicationClient, 0);
        }

        /// <summary>
        /// 为指定的单播通信通道利用当前总线中的<seealso cref="PtlDevice"/>实例初始化并启动单播命令队列执行器。
        /// </summary>
        /// <param name="communicationClient">用于单播的通信通道。</param>
        /// <param name="throttleSleepMilliseconds">为防止线程独占而在每次执行单播命令队列后的沉睡时间（单位：毫秒），非正数（不大于0）表示不沉睡。</param>
        public virtual void StartUnicastCommandQueue(ICommunicationClient communicationClient, int throttleSleepMilliseconds)
        {
            // A null client is rejected before any state changes, so a failed call leaves the bus
            // as it was.
            if (communicationClient == null)
                throw new ArgumentNullException("communicationClient");

            // The client must be stored before AttachUnicastDevicesEvents, which subscribes
            // through this field.
            this.unicastCommunicationClient = communicationClient;

            // The executor receives the bus itself, so it works with this bus's devices and the
            // client stored above.
            this.unicastCommandQueueExecutor = new CommandQueueExecutor(this, throttleSleepMilliseconds);

            // Subscribing before Start puts the handlers in place before the executor begins
            // running.
            this.AttachUnicastDevicesEvents();

            this.unicastCommandQueueExecutor.Start();
        }

        /// <summary>
        /// 启动可能因停止命令队列执行而暂停的命令队列执行。
        /// </summary>
        public void StartommandQueueExecutor()
        {
            // Does nothing before StartUnicastCommandQueue or after the queue was stopped for good.
            if (this.unicastCommandQueueExecutor != null)
            {
                // Subscribes again because StopCommandQueueExecutor detached every handler. The
                // executor object itself is reused, not rebuilt.
                this.AttachUnicastDevicesEvents();
                this.unicastCommandQueueExecutor.Start();
            }
        }

        /// <summary>
        /// 暂停命令队列的执行，当前正在执行状态的命令队列执行器在完成执行中的工作后被挂起，以后的工作可以通过调用'StartommandQueueExecutor'方法恢复。
        /// </summary>
        public void StopCommandQueueExecutor()
        {
            // Runs even when no executor exists, because DetachUnicastDevicesEvents can cope with
            // a null client.
            this.DetachUnicastDevicesEvents();

            if (this.unicastCommandQueueExecutor != null)
                this.unicastCommandQueueExecutor.Stop();
        }

        /// <summary>
        /// 终止<seealso cref="RS485Bus"/>的单播命令队列执行器，通常无需显式调用该方法，因为<seealso cref="RS485Bus"/>
        /// 并非独立运作，当需要更换单播通道或停止单播通信时，会自动停止单播命令队列执行器。
        /// </summary>
        public void StopUnicastCommandQueue()
        {
            this.StopUnicastCommandQueue(false);
        }

        /// <summary>
        /// 终止<seealso cref="RS485Bus"/>的单播命令队列执行器，通常无需显式调用该方法，因为<seealso cref="RS485Bus"/>
        /// 并非独立运作，当需要更换单播通道或停止单播通信时，会自动停止单播命令队列执行器。
        /// </summary>
        /// <param name="waitExecuteThreadQuit">是否等待工作线程完成执行。</param>
        public virtual void StopUnicastCommandQueue(bool waitExecuteThreadQuit)
        {
            this.DetachUnicastDevicesEvents();

            if (this.unicastCommandQueueExecutor != null)
            {
                // The flag decides whether this call blocks until the worker thread has finished.
                this.unicastCommandQueueExecutor.StopThread(waitExecuteThreadQuit);
                // Once this is null, StartommandQueueExecutor has nothing to resume. A new
                // StartUnicastCommandQueue call is needed to build a fresh executor.
                this.unicastCommandQueueExecutor = null;
            }

            this.unicastCommunicationClient = null;
        }

        /// <summary>
        /// 将指定类型的广播显示消息添加到当前总线的单播通道的命令队列。
        /// </summary>
        /// <param name="addresses">指定显示设备地址集合。</param>
        /// <param name="deviceType">指定的PTL显示设备类型。</param>
        /// <param name="displayItem">广播显示消息。</param>
        /// <param name="lightMode">指定显示灯效模式。</param>
        public void MulticastDisplay900U(ICollection<byte> addresses, Ptl900UType deviceType, Display900UItem displayItem, LightMode lightMode)
        {
            // Defaults are silent sound, the default background, waiting for queue space, no F1/OK
            // colour change, and 0 ms, which means the display lasts until it is replaced.
            this.MulticastDisplay900U(addresses, deviceType, displayItem, lightMode, Communication.Command.SoundMode.Silent, Communication.Command.SurfaceBackground.Default, true, false, 0);
        }
        /// <summary>
        /// 将指定类型的广播显示消息添加到当前总线的单播通道的命令队列。
        /// </summary>
        /// <param name="addresses">指定显示设备集合。</param>
        /// <param name="deviceType">指定的PTL显示设备类型。</param>
        /// <param name="displayItem">广播显示消息。</param>
        /// <param name="lightMode">指定显示灯效模式。</param>
        /// <param name="sound">指定显示声效模式。</param>
        /// <param name="background">指定显示背景颜色。</param>
        /// <param name="mustCollect">是否等待直到有空间收录该显示信息。</param>
        /// <param name="enableF1OkColorAfterPress">是否启用按键后改变F1或OK按键灯颜色（如果有）。</param>
        /// <param name="waitMillisecondsForDisplay">显示时长，单位为毫秒，0表示无限持续显示。</param>
        public virtual void MulticastDisplay900U(ICollection<byte> addresses, Ptl900UType deviceType, Display900UItem displayItem, LightMode lightMode, SoundMode sound, SurfaceBackground background, bool mustCollect, bool enableF1OkColorAfterPress, int waitMillisecondsForDisplay)
        {
            // Throws when the queue was never started or has been fully stopped. A paused executor
            // is still present and accepts the message.
            if (this.unicastCommandQueueExecutor == null)
                throw new InvalidOperationException(Resources.NeedStartUnicastCommandQueue);

            this.unicastCommandQueueExecutor.SendMulticastDisplay(addresses, deviceType, displayItem, lightMode, sound, background, mustCollect, enableF1OkColorAfterPress, waitMillisecondsForDisplay);
        }

        /// <summary>
        /// 将指定设备的红色显示清除广播消息添加到当前总线的单播通道的命令队列。
        /// </summary>
        /// <param name="addresses">指定前2位LED显示器集合。</param>
        public virtual void MulticastClear900U(ICollection<byte> addresses)
        {
            if (this.unicastCommandQueueExecutor == null)
                throw new InvalidOperationException(Resources.NeedStartUnicastCommandQueue);

            // Only the addresses are passed on; the executor builds the clear message from them.
            this.unicastCommandQueueExecutor.SendMulticast(addresses);
        }

        /// <summary>
        /// 与当前总线（BUS）关联的事件
        /// </summary>
        private void AttachUnicastDevicesEvents()
        {
            //P2P通信通道事件
            this.unicastCommunicationClient.ConnectionError += this.OnUnicastCommunicationClientConnectionError;
            // .NET events accept duplicate subscriptions, so every attach has to be balanced by a
            // detach. Otherwise each event would be handled, and logged, twice.
            this.unicastCommunicationClient.ConnectedChanged += this.OnConnectedChanged;

            //IOBUS Devices消息事件
            foreach (PtlDevice item in this.devices)
            {
                // Only devices in the collection at this moment are subscribed. Devices added
                // later get no handlers until the next attach.
                item.Error += this.OnDeviceError;
                item.InErrorChanged += this.OnDeviceInErrorChanged;
            }
        }

        /// <summary>
        /// 解除与当前总线（BUS）关联的事件
        /// </summary>
        private void DetachUnicastDevicesEvents()
        {
            // The client is null before the first start and after a full stop. The device loop
            // still runs, because removing a handler that was never added has no effect.
            if (this.unicastCommunicationClient != null)
            {
                //通信通道
                this.unicastCommunicationClient.ConnectionError -= this.OnUnicastCommunicationClientConnectionError;
                this.unicastCommunicationClient.ConnectedChanged -= this.OnConnectedChanged;
            }

            //IOBUS Devices消息事件
            foreach (PtlDevice item in this.devices)
            {
                item.Error -= this.OnDeviceError;
                item.InErrorChanged -= this.OnDeviceInErrorChanged;
            }
        }

        private void OnUnicastCommunicationClientConnectionError(object sender, ConnectionErrorEventArgs e)
        {
            // The event is raised before the throttle check, so subscribers see every error even
            // when the log entry is skipped.
            this.OnCommunicationClientConnectionError(e);

            string logSource = this.unicastCommunicationClient.Name;
            //计时器：如果打印时间大于规定的上报时间，则打印错误日志，并更新时间
            if (DateTime.Now - this.lastReportCommunicationExceptionTime > this.ReportCommunicationExceptionInterval)
            {
                Logger.Instance.Write(logSource, e.Exception.ToString(), LogLevel.Error);

                // The time is updated only when an entry is written. For errors at 10:00:00,
                // 10:00:30 and 10:01:05, the first is logged, the second is skipped (30 s), and
                // the third is logged (65 s since the last log).
                this.lastReportCommunicationExceptionTime = DateTime.Now;
            }
        }

        private void OnConnectedChanged(object sender, System.EventArgs e)
        {
            this.OnCommunicationClientConnectedChanged(e);

            string logSource = this.unicastCommunicationClient.Name;

            //假如未连接，则设置当前bus所有设备IsInError为Unknown，并且写日志
            if (this.unicastCommunicationClient.Connected != true)
            {
                foreach (PtlDevice device in this.Devices)
                {
                    // Null marks the device's error state as unknown. A later InError == false
                    // report then goes through OnDeviceInErrorChanged.
                    device.InError = null;
                }
                Logger.Instance.Write(logSource, Resources.CommunicationLostThenSetDevicesInErrorUnknown, LogLevel.Information);
            }
        }

        private void OnDeviceError(object sender, PtlDeviceErrorEventArgs e)
        {
            var d = (PtlDevice)sender;
            // The source combines the client name, Resources.Dash and the device address, so each
            // device's entries can be told apart.
            string logSource = unicastCommunicationClient.Name + Resources.Dash + d.Address;

            Logger.Instance.Write(logSource, e.Exception.ToString(), LogLevel.Error);
        }

        private void OnDeviceInErrorChanged(object sender, EventArgs e)
        {
            var device = (PtlDevice)sender;
            string logSource = unicastCommunicationClient.Name + Resources.Dash + device.Address;

            // Only transitions to false are acted on; changes to true or to null are ignored here.
            if (device.InError == false)
            {
                // Example: a device reports false once and is only recorded. After a disconnect
                // sets it to null and it reports false again, it is found in the list and
                // refreshed.
                if (this.deviceInErrorResolvedList.Contains(device))
                {
                    Logger.Instance.Write(logSource, Resources.ErrorRepairedThenRefresh, LogLevel.Information);

                    // Refresh runs on a thread-pool thread, so this handler returns without
                    // waiting for it.
                    ThreadPool.QueueUserWorkItem(state => device.Refresh());
                }
                else
                {
                    this.deviceInErrorResolvedList.Add(device);
                }
            }
        }

        /// <summary>
        /// 返回当前实例的BusName属性的字符串表示
        /// </summary>
        public override string ToString()
        {
            return this.BusName.ToString();
        }

        #region IXmlSerializable接口实现

        /// <summary>
        /// 生成对象的 XML 表示形式。这是默认实现，由于本类型及其包含成员均可支持序列化，总是返回null（Nothing）。
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// 将对象转换为 XML 表示形式。
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // A new serializer is built on each call.
            XmlSerializer s = new XmlSerializer(typeof(PtlDeviceCollection));

            // Index is written as its own element before the devices, and ReadXml expects exactly
            // this order.
            writer.WriteStartElement("Index");
            writer.WriteValue(this.Index);
            writer.WriteEndElement();

            s.Serialize(writer, this.devices);
        }

        /// <summary>
        /// 从对象的 XML 表示形式生成该对象。
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            XmlSerializer s = new XmlSerializer(typeof(PtlDeviceCollection));

            // Expects the bus wrapper, then Index, then the device collection, then the closing
            // tag. Any other order makes XmlReader throw.
            reader.ReadStartElement();//Rs485Bus

            reader.ReadStartElement();//Index
            // The int is narrowed to byte; under the default unchecked context, 256 would become
            // 0.
            this.index = (byte)reader.ReadContentAsInt();//Content
            reader.ReadEndElement();//Index

            // Replaces the whole collection. Handlers attached to the previous device objects are
            // not moved over.
            this.devices = (PtlDeviceCollection)s.Deserialize(reader);

            reader.ReadEndElement();//Rs485Bus
        }

        #endregion
    }
}
