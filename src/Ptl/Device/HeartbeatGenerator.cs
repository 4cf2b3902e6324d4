/*
 * Runs one background thread that, every HeartBeatTimeSpan seconds, calls TryAddHeartbeat on every
 * device of every bus of every channel in the project. Start creates the thread only when none is
 * running. Stop aborts the thread and waits for it to end. Both run under syncRoot, so a Start
 * after Stop begins a fresh thread.
 */
using System;
using System.Threading;
using Ptl.Device.Log;

namespace Ptl.Device
{
    /// <summary>
    /// 心跳发生器：启动后每隔 HeartBeatTimeSpan 秒给工程中所有通道、总线上的空闲设备排入一个心跳命令。
    /// </summary>
    public class HeartbeatGenerator
    {
        private readonly InstallProject project;
        private readonly object syncRoot = new object();
        private int heartBeatTimeSpan = 15;
        private Thread thread;

        public HeartbeatGenerator(InstallProject project)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            this.project = project;
        }

        /// <summary>
        /// 心跳间隔，单位为秒。
        /// </summary>
        public int HeartBeatTimeSpan
        {
            get { return this.heartBeatTimeSpan; }
            set { this.heartBeatTimeSpan = value; }
        }

        public void Start()
        {
            lock (this.syncRoot)
            {
                if (this.thread == null)
                {
                    this.thread = new Thread(this.ThreadMain);
                    this.thread.IsBackground = true;
                    this.thread.Start();
                }
            }
        }

        public void Stop()
        {
            lock (this.syncRoot)
            {
                if (this.thread != null)
                {
                    // Abort interrupts the loop even in the middle of a sleep, and Join waits for
                    // the thread to end before the field is cleared.
                    this.thread.Abort();
                    this.thread.Join();
                    this.thread = null;
                }
            }
        }

        private void ThreadMain()
        {
            while (true)
            {
                try
                {
                    foreach (XChannelBase channel in this.project.CommunicationChannels)
                    {
                        foreach (RS485Bus bus in channel.Buses)
                        {
                            foreach (PtlDevice device in bus.Devices)
                            {
                                device.TryAddHeartbeat();
                            }
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    // The abort is rethrown so that Stop ends the thread instead of having the
                    // abort logged as an error.
                    throw;
                }
                catch (Exception ex)
                {
                    // Any other failure during a pass is logged, and the loop carries on after the
                    // normal wait.
                    Logger.Instance.Write(this.GetType().Name, ex.ToString(), LogLevel.Error);
                }

                // The interval is read on every pass, so a new HeartBeatTimeSpan takes effect
                // after the current wait. The default of 15 means a 15000 ms sleep.
                Thread.Sleep(this.heartBeatTimeSpan * 1000);
            }
        }
    }
}
