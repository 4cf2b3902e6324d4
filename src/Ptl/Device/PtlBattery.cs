/*
 * Represents a battery device that searches battery power through deferred commands and reports to
 * subscribers through its BatterySearch event. Search appends a power-collection command to the
 * deferred list. ProcessCommands first lets the base device handle its own queue, then executes at
 * most the first deferred command and removes it only on success. OnBatterySearch calls
 * subscribers directly rather than through EventDispatcher, and passes their exceptions to
 * EventSubscriber.ReportUnhandled.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ptl.Device.Communication;
using BatteryCommands;
using Commands;
using Execution;

namespace Ptl.Device
{
    [Serializable]
    public class PtlBattery : PtlDevice
    {
        public PtlBattery() { this.MajorType = PtlDeviceType.PtlBattery; }

        PtlBatteryType minorType;

        public PtlBatteryType MinorType { get { return this.minorType; } set { this.minorType = value; } }

        /// <summary>
        /// Shared by every battery device, and null until first read.
        /// </summary>
        static Encoding surfaceTextEncoding;

        public static Encoding SurfaceTextEncoding
        {
            get
            {
                // Resolved lazily: GB2312 when the runtime provides it, otherwise UTF-8 when
                // GetEncoding rejects the name with ArgumentException. Assigning a value first
                // skips this lookup.
                if (PtlBattery.surfaceTextEncoding == null)
                {
                    try
                    {
                        PtlBattery.surfaceTextEncoding = Encoding.GetEncoding("GB2312");
                    }
                    catch (ArgumentException)
                    {
                        PtlBattery.surfaceTextEncoding = Encoding.UTF8;
                    }
                }
                return PtlBattery.surfaceTextEncoding;
            }
            set
            {
                // Null is rejected; a non-null value replaces the encoding for all batteries.
                if (value == null)
                    throw new ArgumentNullException("value");
                PtlBattery.surfaceTextEncoding = value;
            }
        }

        [NonSerialized]
        EventHandler<BatterySearchPowerArgs> batterySearch;

        public override void Initialize()
        {
            this.ClearCommandQueue();
            this.ResetCommunicationStatistics();
        }

        public override void Refresh() { }

        /// <summary>
        /// Only queues the request; the command runs in a later ProcessCommands call, after any
        /// commands already deferred.
        /// </summary>
        public void Search()
        {
            CollectBatteryPower command = new CollectBatteryPower();
            this.RemoveHeartbeat();
            lock (this.GetSyncRoot())
            {
                // The deferred list is shared with ProcessCommands, so it is changed only under
                // the sync root.
                this.GetDeferredCommands().Add(command);
            }
        }

        public event EventHandler<BatterySearchPowerArgs> BatterySearch
        {
            add
            {
                var current = this.batterySearch;
                EventHandler<BatterySearchPowerArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<BatterySearchPowerArgs> combined = (EventHandler<BatterySearchPowerArgs>)System.Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.batterySearch, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<BatterySearchPowerArgs> current = this.batterySearch;
                EventHandler<BatterySearchPowerArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<BatterySearchPowerArgs> combined = (EventHandler<BatterySearchPowerArgs>)System.Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.batterySearch, combined, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Invokes subscribers synchronously on the calling thread. A throwing subscriber stops the
        /// rest of the invocation list, and its exception goes to ReportUnhandled instead of the
        /// caller.
        /// </summary>
        internal void OnBatterySearch(BatterySearchPowerArgs e)
        {
            try
            {
                EventHandler<BatterySearchPowerArgs> handler = this.batterySearch;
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

        internal override CommunicationStatistics ProcessCommands(ICommunicationClient communicationClient)
        {
            if (communicationClient == null)
                throw new ArgumentNullException("communicationClient");
            // Lock commands and heartbeats are queued on the base device.
            base.ProcessCommands(communicationClient);

            CommunicationStatistics statistics = null;
            lock (this.GetStatisticsLock())
            {
                if (statistics == null)
                    statistics = new CommunicationStatistics();
                PtlCommand command = null;
                lock (this.GetSyncRoot())
                {
                    // At most one deferred command runs per call, taken from the head so commands
                    // run in the order they were queued.
                    if (statistics == null || statistics.TotalCount == 0)
                        if (GetDeferredCommands().Count > 0)
                            command = GetDeferredCommands()[0];
                }
                if (command != null)
                {
                    if (statistics == null)
                        statistics = new CommunicationStatistics();
                    // Runs outside the sync root, so Search can append commands while it executes.
                    ExecutionResult result = command.Execute(this, communicationClient);
                    statistics.Merge(result.GetStatistics());
                    // A failed command stays first and is retried on the next call, holding back
                    // later ones; success removes that exact instance.
                    if (result.GetSuccess())
                    {
                        lock (this.GetSyncRoot())
                            GetDeferredCommands().Remove(command);
                    }
                }
            }
            return statistics;
        }
    }
}
