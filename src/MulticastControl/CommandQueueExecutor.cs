/*
 * Runs a background loop that walks the devices of one RS485 bus and has each device process its
 * queued commands over the bus's communication client, and sends multicast frames that address
 * several devices at once. The per-device processing and every multicast Execute take the same
 * lock, so a multicast frame cannot go out while a device is mid-exchange on the shared client.
 * Before sending, both multicast methods check that every address has a device and that each is a
 * Ptl900U, then clear the devices' command queues. Start must be called for the loop to run; Stop
 * or StopThread ends it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

using MulticastCommands;
using MulticastRequests;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Command;
using Ptl.Device.Log;
using Ptl.Device.Properties;

namespace MulticastControl
{
    /// <summary>
    /// RS485组播总线线程
    /// </summary>
    internal class CommandQueueExecutor
    {
        /// <summary>
        /// 组播总线
        /// </summary>
        private readonly RS485Bus rs485Bus;

        /// <summary>
        /// 扫描间隔(毫秒，小于等于0表示不睡眠)
        /// </summary>
        private readonly int scanInterval;

        /// <summary>
        /// 管理线程
        /// </summary>
        private Thread scanThread;

        /// <summary>
        /// 线程中断标记
        /// </summary>
        private bool aborted;

        /// <summary>
        /// 组播线程锁
        /// </summary>
        private readonly object multicastLockObject = new object();

        /// <summary>
        /// 初始化RS485组播线程器
        /// </summary>
        /// <param name="rs485Bus">
        /// 组播总线
        /// </param>
        /// <param name="scanInterval">
        /// 扫描间隔(毫秒，小于等于0表示不睡眠)
        /// </param>
        public CommandQueueExecutor(RS485Bus rs485Bus, int scanInterval)
        {
            // The bus is required because every other member reads its Devices, Index or
            // CommunicationClient.
            if (rs485Bus == null)
            {
                throw new ArgumentNullException("rs485Bus");
            }

            this.rs485Bus = rs485Bus;
            // The interval is not validated; zero or a negative value turns off the per-device
            // sleep in DoRead.
            this.scanInterval = scanInterval;
        }

        /// <summary>
        /// 启动线程管理
        /// </summary>
        public void Start()
        {
            // With no devices no thread is created, so scanThread stays null and StopThread then
            // does nothing.
            if (rs485Bus.Devices.Count > 0)
            {
                scanThread = new Thread(new ThreadStart(DoRead));
                // The thread name joins this type's full name with the client name, which makes
                // the bus identifiable in a debugger or thread dump.
                scanThread.Name = string.Format(CultureInfo.InvariantCulture,
                    "{0}({1})",
                    GetType().FullName,
                    rs485Bus.CommunicationClient.Name);
                // A background thread does not keep the process alive at exit.
                scanThread.IsBackground = true;
                // The flag is reset before starting, so Start after a StopThread runs the loop
                // again.
                aborted = false;
                scanThread.Start();
            }
        }

        /// <summary>
        /// 执行读取操作
        /// </summary>
        private void DoRead()
        {
            // The flag is checked once per pass and again before each device, so a stop request
            // takes effect before the next device is processed rather than only after the full
            // pass.
            while (!aborted)
            {
                foreach (PtlDevice device in rs485Bus.Devices)
                {
                    if (!aborted)
                    {
                        // Same lock as the multicast Execute calls, so a device's ProcessCommands
                        // and a multicast frame never share the client at once.
                        lock (this.multicastLockObject)
                        {
                            device.ProcessCommands(rs485Bus.CommunicationClient);
                        }

                    }

                    // This runs after every device, so one pass takes at least device count times
                    // scanInterval. For example, 20 devices at 10 ms is 200 ms, plus the 15 ms
                    // below. An interval of 0 or less means no sleep.
                    if (scanInterval > 0)
                    {
                        Thread.Sleep(scanInterval);
                    }
                }

                // This fixed pause runs after every pass, even when scanInterval is zero or less,
                // so the loop never cycles without sleeping.
                Thread.Sleep(15);
            }
        }

        /// <summary>
        /// 中断
        /// </summary>
        public void Stop()
        {
            // Stop always waits for the thread to end.
            StopThread(true);
        }

        /// <summary>
        /// 中断
        /// </summary>
        /// <param name="join">
        /// 是否中断子线程
        /// </param>
        public void StopThread(bool join)
        {
            if (scanThread != null)
            {
                // Setting the flag lets DoRead leave its loop by itself; when join is false only
                // the flag is set and scanThread keeps its reference.
                aborted = true;

                if (join)
                {
                    try
                    {
                        // Abort interrupts a sleep or a ProcessCommands call in progress, and Join
                        // waits until the thread has ended before the reference is cleared; any
                        // exception here is discarded, and then scanThread is left as it was.
                        scanThread.Abort();
                        scanThread.Join();
                        scanThread = null;
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// 组播控制命令
        /// </summary>
        /// <param name="addressCollection">
        /// 设备地址集合
        /// </param>
        /// <param name="minorType">
        /// 设备小类型
        /// </param>
        /// <param name="item">
        /// 显示数据项
        /// </param>
        /// <param name="lightMode">
        /// 灯光模式
        /// </param>
        /// <param name="soundMode">
        /// 蜂鸣器模式
        /// </param>
        /// <param name="background">
        /// 背景颜色
        /// </param>
        /// <param name="offAfterDelay">
        /// 延迟固定时间后删除显示
        /// </param>
        /// <param name="back">
        /// 动画显示结束后删除显示
        /// </param>
        /// <param name="delay">
        /// 命令发送完毕后的延迟毫秒数
        /// </param>
        public void SendMulticastDisplay(ICollection<byte> addressCollection, Ptl900UType minorType, Display900UItem item, LightMode lightMode, SoundMode soundMode, SurfaceBackground background, bool offAfterDelay, bool back, int delay)
        {
            // A null or empty collection returns quietly, with no send and no exception.
            if (addressCollection == null || addressCollection.Count == 0)
            {
                return;
            }

            // Order matters: IsOffline runs first because the later checks read members of
            // Devices[address] without a null check, and IsMinorTypeNotTheSame casts to Ptl900U,
            // which holds only after IsNotPtl900U has passed. These run on the caller's thread, so
            // the ArgumentExceptions reach the caller.
            if (IsOffline(addressCollection))
            {
                throw new ArgumentException(Resources.MulticastDeviceOffline, "addressCollection");
            }

            if (IsNotPtl900U(addressCollection))
            {
                throw new ArgumentException(Resources.MulticastDeviceNotPtl900U, "addressCollection");
            }

            if (IsMinorTypeNotTheSame(addressCollection, minorType))
            {
                throw new ArgumentException(Resources.MulticastDeviceMinorTypeNotTheSame, "addressCollection");
            }

            // Everything below runs on a pool thread, so the method returns right after
            // validation; send failures are only logged and never reach the caller.
            ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object state)
            {
                // A pool thread may come back named by an earlier work item, and a name is set once.
                try
                {
                    Thread.CurrentThread.Name = string.Format(CultureInfo.InvariantCulture,
                        "{0}({1})",
                        this.GetType().FullName,
                        this.rs485Bus.CommunicationClient.Name);
                }
                catch (InvalidOperationException)
                {
                }

                //等待RsBus执行完命令
                for (int i = 0; i < 1000; i++)//必须使用计数，防止有设备不停地发命令
                {
                    // Polls at most 1000 times with at least 1 ms sleep each, so the wait is about
                    // a second or more; after the limit, pending commands are dropped below with
                    // one warning per affected device.
                    if (!HasUnfinishedCommand(addressCollection))
                    {
                        break;
                    }

                    Thread.Sleep(1);
                }

                //清空设备命令队列
                ClearCommandQueue(addressCollection, true);

                //发送组播命令
                MulticastDisplay900UProtocol protocol = new MulticastDisplay900UProtocol();
                // The frame carries the bus index, every address, the minor type, the item and the
                // light, sound and background settings; offAfterDelay, back and delay are not put
                // in it.
                protocol.SetBusIndex(this.rs485Bus.Index);
                foreach (byte address in addressCollection)
                {
                    protocol.GetAddressSet().Add(address);
                }
                protocol.SetDeviceType(minorType);
                protocol.Item = item;
                protocol.SetLightMode(lightMode);
                protocol.SetSoundMode(soundMode);
                protocol.SetSurfaceBackground(background);

                // Set only by the catch below; it selects the per-device fallback.
                bool multicastFailure = false;

                try
                {
                    // Shares the lock with DoRead so the frame is not mixed with a device's own
                    // traffic.
                    lock (this.multicastLockObject)
                    {
                        this.rs485Bus.CommunicationClient.Execute(protocol);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.Write(this.rs485Bus.CommunicationClient.Name, ex.ToString(), LogLevel.Error);
                    multicastFailure = true;
                }

                //如果组播命令失败，就直接显示
                if (multicastFailure)
                {
                    // Fallback: each device's queue is cleared, its display is cleared, and the
                    // item is shown through that device's own Display call with all the original
                    // settings; the return skips the delay and re-enqueue steps below.
                    foreach (byte address in addressCollection)
                    {
                        Ptl900U ptl900U = (Ptl900U)this.rs485Bus.Devices[address];
                        ptl900U.ClearCommandQueue();
                        ptl900U.Clear();
                        ptl900U.Display(new Display900UItem[] { item }, lightMode, soundMode, background, offAfterDelay, back, delay);
                    }
                    return;
                }

                // This sleep blocks the pool thread, not the caller.
                if (delay > 0)
                {
                    Thread.Sleep(delay);
                }

                // With offAfterDelay, each device then gets the same item enqueued as a single
                // display with offAfterDelay and back, since the multicast frame itself carries
                // neither flag.
                if (offAfterDelay)
                {
                    foreach (byte address in addressCollection)
                    {
                        ((Ptl900U)this.rs485Bus.Devices[address]).EnqueueSingleDisplay(item, lightMode, soundMode, background, offAfterDelay, back);
                    }
                }
            }));
        }

        /// <summary>
        /// 组播控制命令
        /// </summary>
        /// <param name="addressCollection">
        /// 设备地址集合
        /// </param>
        /// <exception cref="ArgumentException">
        /// 如果设备没有连接，抛出该异常;
        /// 如果设备不是PTL900U,抛出该异常.
        /// </exception>
        public void SendMulticast(ICollection<byte> addressCollection)
        {
            // Unlike SendMulticastDisplay this runs wholly on the caller's thread, does not wait
            // for queues to drain and does not check the minor type.
            if (addressCollection == null || addressCollection.Count == 0)
            {
                return;
            }

            if (IsOffline(addressCollection))
            {
                throw new ArgumentException(Resources.MulticastDeviceOffline, "addressCollection");
            }

            if (IsNotPtl900U(addressCollection))
            {
                throw new ArgumentException(Resources.MulticastDeviceNotPtl900U, "addressCollection");
            }

            //清空设备命令队列
            ClearCommandQueue(addressCollection, false);

            // This frame carries only the bus index and the address set.
            MulticastFrameProtocol protocol = new MulticastFrameProtocol();
            protocol.SetBusIndex(this.rs485Bus.Index);
            foreach (byte address in addressCollection)
            {
                protocol.GetAddressSet().Add(address);
            }

            // A failure is only logged; there is no per-device fallback here, and the Clear loop
            // below runs either way.
            try
            {
                lock (this.multicastLockObject)
                {
                    this.rs485Bus.CommunicationClient.Execute(protocol);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Write(this.rs485Bus.CommunicationClient.Name, ex.ToString(), LogLevel.Error);
            }

            //清空devices显示内容
            foreach (byte address in addressCollection)
            {
                // Every device's display is cleared whether or not the frame was sent.
                Ptl900U ptl900U = (Ptl900U)this.rs485Bus.Devices[address];
                ptl900U.Clear();
            }
        }

        /// <summary>
        /// 是否存在设备尚未上线
        /// </summary>
        /// <param name="addressCollection">
        /// 设备地址集合
        /// </param>
        /// <returns>
        /// 存在返回true；否则返回false
        /// </returns>
        private bool IsOffline(IEnumerable<byte> addressCollection)
        {
            // A missing device reads as null from Devices; the first null found returns true.
            foreach (byte address in addressCollection)
            {
                if (this.rs485Bus.Devices[address] == null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 是否存在设备不是PTL900U
        /// </summary>
        /// <param name="addressCollection">
        /// 设备地址集合
        /// </param>
        /// <returns>
        /// 存在返回true；否则返回false
        /// </returns>
        private bool IsNotPtl900U(IEnumerable<byte> addressCollection)
        {
            foreach (byte address in addressCollection)
            {
                // Relies on IsOffline having passed, since a null device would throw here.
                if (this.rs485Bus.Devices[address].MajorType != PtlDeviceType.Ptl900U)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 设备小类型是否一致
        /// </summary>
        /// <param name="addressCollection">
        /// 设备地址集合
        /// </param>
        /// <param name="minorType">
        /// 设备小类型
        /// </param>
        /// <returns>
        /// 不是返回true；否则返回false
        /// </returns>
        private bool IsMinorTypeNotTheSame(IEnumerable<byte> addressCollection, Ptl900UType minorType)
        {
            foreach (byte address in addressCollection)
            {
                // The cast holds only because IsNotPtl900U has already passed for the same
                // collection.
                if (((Ptl900U)this.rs485Bus.Devices[address]).MinorType != minorType)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 设备是否存在并发操作
        /// </summary>
        /// <param name="addressCollection">
        /// 设备地址集合
        /// </param>
        /// <returns>
        /// 存在返回true；否则返回false
        /// </returns>
        private bool HasUnfinishedCommand(IEnumerable<byte> addressCollection)
        {
            foreach (byte address in addressCollection)
            {
                // Any device with a queued command makes the whole set count as busy.
                if (this.rs485Bus.Devices[address].CommandCount > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 清空设备命令队列
        /// </summary>
        /// <param name="addressCollection">
        /// 设备地址集合
        /// </param>
        /// <param name="log">
        /// 是否写日志
        /// </param>
        private void ClearCommandQueue(IEnumerable<byte> addressCollection, bool log)
        {
            foreach (byte address in addressCollection)
            {
                PtlDevice device = this.rs485Bus.Devices[address];
                // Devices with empty queues are skipped, so a warning is written only for a device
                // whose pending commands were actually dropped.
                if (device.CommandCount > 0)
                {
                    device.ClearCommandQueue();
                    if (log)
                    {
                        Logger.Instance.Write(this.rs485Bus.CommunicationClient.Name,
                            string.Format(CultureInfo.CurrentCulture,
                            Resources.MulticastDeviceHasUnfinishedCommandFormat,
                            address),
                            LogLevel.Warning);
                    }
                }
            }
        }
    }
}
