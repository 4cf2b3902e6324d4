/*
 * Models an input port whose collection flag and last known status raise change events, and which
 * sends commands to the device one at a time during communication polling. Setting EnableCollect
 * or Status raises its event only when the value actually changes, and the event is delivered
 * through EventDispatcher on the thread the event mode selects. Clear and the polling pass share
 * one command list guarded by the sync root. Clear appends a clear command. Each poll adjusts the
 * collect command to match EnableCollect, then runs at most the head command, and only when the
 * base port did no work.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Command;
using Ptl.Device.Log;
using ByteSettingCommands;
using ClearInputPortCommands;
using Commands;
using EventDispatch;
using Execution;
using InputPortCommands;

namespace Ptl.Device
{
    [Serializable]
    public class InputPort : IOPort
    {
        public InputPort() { }

        /// <summary>
        /// Not serialized, so subscribers are not carried along when a port is serialized.
        /// </summary>
        [NonSerialized]
        EventHandler enableCollectChanged;
        [NonSerialized]
        EventHandler statusChanged;

        Nullable<InputPortStatus> status;
        /// <summary>
        /// Runtime state, left out of XML and SOAP serialization.
        /// </summary>
        [XmlIgnore, SoapIgnore]
        public virtual bool EnableCollect
        {
            get
            {
                return this.enableCollect;
            }
            set
            {
                if (this.enableCollect != value)
                {
                    this.enableCollect = value;
                    this.OnEnableCollectChanged(EventArgs.Empty);
                }
            }
        }

        [XmlIgnore, SoapIgnore]
        public Nullable<InputPortStatus> Status
        {
            get
            {
                return this.status;
            }

            protected internal set
            {
                Nullable<InputPortStatus> oldValue = this.status;
                Nullable<InputPortStatus> newValue = value;

                // Compares both value and presence, so null to null raises nothing. Null to
                // default(InputPortStatus) does raise, because HasValue differs even though
                // GetValueOrDefault matches.
                if (!(oldValue.GetValueOrDefault() == newValue.GetValueOrDefault() & oldValue.HasValue == newValue.HasValue))
                {
                    this.status = value;
                    this.OnStatusChanged(EventArgs.Empty);
                }
            }
        }

        public event EventHandler EnableCollectChanged
        {
            add
            {
                // Subscribes without a lock: the combined delegate is published only if the field
                // still holds the snapshot it was built from; otherwise the loop retries with the
                // value another thread stored.
                EventHandler current = this.enableCollectChanged;
                EventHandler previous;
                do
                {
                    previous = current;
                    EventHandler combined = (EventHandler)System.Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.enableCollectChanged, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler current = this.enableCollectChanged;
                EventHandler previous;
                do
                {
                    previous = current;
                    EventHandler combined = (EventHandler)System.Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.enableCollectChanged, combined, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        protected virtual void OnEnableCollectChanged(EventArgs e)
        {
            // Takes a snapshot of the subscriber list. Handlers are queued for dispatch, so they
            // may run after this method returns and after later changes to the port.
            EventHandler handler = this.enableCollectChanged;
            if (handler != null)
            {
                EventDispatcher.Instance().RaiseEvent(handler, this, e);
            }
        }

        public event EventHandler StatusChanged
        {
            add
            {
                EventHandler current = this.statusChanged;
                EventHandler previous;
                do
                {
                    previous = current;
                    EventHandler combined = (EventHandler)System.Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.statusChanged, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler current = this.statusChanged;
                EventHandler previous;
                do
                {
                    previous = current;
                    EventHandler combined = (EventHandler)System.Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.statusChanged, combined, previous);
                }
                while ((object)current != (object)previous);
            }
        }
        protected virtual void OnStatusChanged(EventArgs e)
        {
            EventHandler handler = this.statusChanged;
            if (handler != null)
            {
                EventDispatcher.Instance().RaiseEvent(handler, this, e);
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            this.Clear();
        }
        /// <summary>
        /// Only queues the command; it is sent by a later GetCommunicationStatistics pass, behind
        /// any commands already in the list.
        /// </summary>
        public virtual void Clear()
        {
            ByteSettingCommand setting = new ByteSettingCommand();
            // The port's Index is carried as the command's byte value.
            setting.Value = this.Index;
            ClearInputPortLogged command = new ClearInputPortLogged(setting);
            this.Owner.RemoveHeartbeat();
            lock (this.GetSyncRoot())
            {
                this.GetCommands().Add(command);
            }
        }

        internal override CommunicationStatistics GetCommunicationStatistics(ICommunicationClient communicationClient)
        {
            if (communicationClient == null)
                throw new ArgumentNullException("communicationClient");

            CommunicationStatistics statistics = null;
            // The state lock is taken before the sync root and held for the whole pass, so two
            // polls of the same port cannot interleave. The sync root is taken only around access
            // to the list.
            lock (this.GetStateLock())
            {
                CommunicationStatistics baseStatistics = base.GetCommunicationStatistics(communicationClient);
                if (baseStatistics != null)
                {
                    if (statistics == null)
                        statistics = new CommunicationStatistics();
                    statistics.Merge(baseStatistics);
                }
                lock (this.GetSyncRoot())
                {
                    // While collection is enabled, a collect command is appended only if none is
                    // already waiting, so repeated polls do not pile them up.
                    if (this.EnableCollect)
                    {
                        bool found = false;
                        for (int i = GetCommands().Count - 1; i >= 0; i--)
                        {
                            if (GetCommands()[i] is CollectInputPortStatus)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            var collectCommand = new CollectInputPortStatus();
                            Owner.RemoveHeartbeat();
                            GetCommands().Add(collectCommand);
                        }
                    }
                    else
                    {
                        // Iterates backwards so that RemoveAt does not shift entries still to be
                        // checked; every waiting collect command is dropped.
                        for (int i = GetCommands().Count - 1; i >= 0; i--)
                        {
                            if (GetCommands()[i] is CollectInputPortStatus)
                            {
                                GetCommands().RemoveAt(i);
                            }
                        }
                    }
                }
                PtlCommand command = null;
                lock (this.GetSyncRoot())
                {
                    // The head command runs only when the base pass reported no traffic. For
                    // example, base statistics with TotalCount 3 mean nothing from this list runs
                    // on this poll.
                    if (statistics == null || statistics.TotalCount == 0)
                        if (GetCommands().Count > 0)
                            command = GetCommands()[0];
                }
                if (command != null)
                {
                    if (statistics == null)
                        statistics = new CommunicationStatistics();
                    // Executed outside the sync root, so Clear may add commands while it runs.
                    ExecutionResult result = command.Execute(this, communicationClient);
                    statistics.Merge(result.GetStatistics());
                    // Only a successful command is removed, and it is removed by reference rather
                    // than by index because the list may have grown while it ran. A failed command
                    // stays at the head and is tried again on the next poll.
                    if (result.GetSuccess())
                    {
                        lock (this.GetSyncRoot())
                            GetCommands().Remove(command);
                    }
                }
            }
            return statistics;
        }
        bool enableCollect;
    }
}
