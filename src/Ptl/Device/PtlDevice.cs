/*
 * Keeps per-device state for a module addressed by one byte: queues of lock commands, one pending
 * status-query heartbeat, lock and error status, and communication statistics. Lock, Refresh and
 * Initialize queue lock commands. A polling caller uses TryAddHeartbeat when the device is idle
 * and calls ProcessCommands with a communication client to send the head lock command and then the
 * heartbeat. _syncRoot guards the collections only briefly, while _lockExecutingCommand is held
 * for a whole run so Refresh cannot insert mid-execution. Status changes raise events through
 * EventDispatcher, and the XmlInclude and SoapInclude lists let the serializers handle each listed
 * subclass.
 */
using Commands;
using EnableCommands;
using EventDispatch;
using Execution;
using LockCommands;
using ProtocolWrapper;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Command;
using System;
using System.Collections.ObjectModel;
using System.Web;
using System.Xml.Schema;
using System.Xml.Serialization;
using LockProtocols;

namespace Ptl.Device {
    /// <summary>
    /// Combination of a type of control module and it's address.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("Address = {Address}")]
    [SoapInclude(typeof(PtlTHS))]
    [SoapInclude(typeof(PtlIOPort))]
    [SoapInclude(typeof(AndonKit))]
    [SoapInclude(typeof(PtlPickBar))]
    [SoapInclude(typeof(PtlTera))]
    [SoapInclude(typeof(PtlTeraSensor))]
    [SoapInclude(typeof(MTC))]
    [SoapInclude(typeof(PtlBattery))]
    [SoapInclude(typeof(Ptl900U))]
    [SoapInclude(typeof(Ptl600U))]
    [SoapInclude(typeof(PtlNFC))]
    [SoapInclude(typeof(PtlEleLock))]
    [SoapInclude(typeof(Rfid))]
    [XmlInclude(typeof(PtlTHS))]
    [XmlInclude(typeof(PtlIOPort))]
    [XmlInclude(typeof(AndonKit))]
    [XmlInclude(typeof(PtlPickBar))]
    [XmlInclude(typeof(PtlTera))]
    [XmlInclude(typeof(PtlTeraSensor))]
    [XmlInclude(typeof(MTC))]
    [XmlInclude(typeof(PtlBattery))]
    [XmlInclude(typeof(Ptl900U))]
    [XmlInclude(typeof(Ptl600U))]
    [XmlInclude(typeof(PtlNFC))]
    [XmlInclude(typeof(PtlEleLock))]
    [XmlInclude(typeof(Rfid))]
    public abstract class PtlDevice {
        /// <summary>
        /// The field and the property attributes together keep Tag out of binary, XML and SOAP
        /// serialization, so it does not survive a round trip.
        /// </summary>
        [NonSerialized]
        private object _tag = null;
        [SoapIgnore]
        [XmlIgnore]
        public object Tag {
            get {
                return this._tag;
            }
            set {
                this._tag = value;
            }
        }

        /// <summary>
        /// Remarks carries no ignore attribute, so the XML and SOAP serializers write it along with
        /// Address.
        /// </summary>
        private string _remarks = null;
        public string Remarks {
            get {
                return this._remarks;
            }
            set {
                this._remarks = value;
            }
        }

        /// <summary>
        /// The default of 1 stands until a constructor or caller assigns an address; an assignment
        /// outside the SpecialAddress unicast range throws and leaves the old value in place.
        /// </summary>
        private byte _address = 1;
        /// <exception cref="ArgumentOutOfRangeException">
        /// The <paramref name="value" /> is less than 1 or greater than 247.
        /// </exception>
        public virtual byte Address {
            get {
                return this._address;
            }
            set {
                if (value < SpecialAddress.UnicastProtocolMinAddress || SpecialAddress.UnicastProtocolMaxAddress < value) {
                    throw new ArgumentOutOfRangeException("value");
                }

                this._address = value;
            }
        }

        /// <summary>
        /// MajorType is not serialized; subclasses set it through the protected setter in their
        /// constructors, as PtlXIOPort does, so a deserialized object gets it from its constructor.
        /// </summary>
        private PtlDeviceType _majorType = default(PtlDeviceType);
        [XmlIgnore]
        [SoapIgnore]
        public PtlDeviceType MajorType {
            get {
                return this._majorType;
            }
            protected set {
                this._majorType = value;
            }
        }

        /// <summary>
        /// Guards the three command collections; code holds it only around list access, never
        /// around Execute, so other threads can queue commands while communication runs.
        /// </summary>
        private readonly object _syncRoot = new object();
        internal object GetSyncRoot() {
            return this._syncRoot;
        }

        private readonly Collection<PtlCommand> _queuedCommands = new Collection<PtlCommand>();
        internal Collection<PtlCommand> GetQueuedCommands() {
            return this._queuedCommands;
        }

        /// <summary>
        /// Deferred commands only count toward CommandCount and are emptied by ClearCommandQueue;
        /// ProcessCommands does not execute them.
        /// </summary>
        private readonly Collection<PtlCommand> _deferredCommands = new Collection<PtlCommand>();
        internal Collection<PtlCommand> GetDeferredCommands() {
            return this._deferredCommands;
        }

        /// <summary>
        /// Heartbeats are excluded, so TryAddHeartbeat checks _heartbeats separately;
        /// TryAddHeartbeat reads this while holding _syncRoot, which is fine because Monitor locks
        /// are reentrant.
        /// </summary>
        public virtual int CommandCount {
            get {
                return this._queuedCommands.Count + this._deferredCommands.Count;
            }
        }

        /// <summary>
        /// Holds at most one status query, because TryAddHeartbeat adds only when this list is
        /// empty.
        /// </summary>
        private readonly Collection<PtlCommand> _heartbeats = new Collection<PtlCommand>();

        /// <summary>
        /// Held for the whole of ProcessCommands and by Refresh; GetStatisticsLock hands out this
        /// same object, so anyone taking it waits for a running command to finish.
        /// </summary>
        private readonly object _lockExecutingCommand = new object();
        internal object GetStatisticsLock() {
            return this._lockExecutingCommand;
        }

        /// <summary>
        /// ResetCommunicationStatistics replaces this instance rather than clearing it.
        /// </summary>
        private CommunicationStatistics _communicationStatistics = new CommunicationStatistics();
        public CommunicationStatistics CommunicationStatistics {
            get {
                return this._communicationStatistics;
            }
        }

        /// <summary>
        /// Null means unknown: Initialize sets it, and only a successful lock command in
        /// ProcessCommands gives it a value.
        /// </summary>
        private LockStatus? _isLocked = null;
        [XmlIgnore]
        [SoapIgnore]
        public LockStatus? IsLocked {
            get {
                return this._isLocked;
            }
            protected set {
                // The event fires only on a real change, including null to a value; assigning the
                // current value is silent.
                if (this._isLocked != value) {
                    this._isLocked = value;

                    this.OnIsLockedChanged(EventArgs.Empty);
                }
            }
        }

        private bool? _inError = null;
        [XmlIgnore]
        [SoapIgnore]
        public bool? InError {
            get {
                return this._inError;
            }
            // Set to true by OnError and back to null by Initialize; like IsLocked it raises its
            // event only on change.
            protected internal set {
                if (this._inError != value) {
                    this._inError = value;

                    this.OnInErrorChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// field: NonSerialized keeps subscribers out of binary serialization; each On method
        /// copies the delegate into a local before the null check, so an unsubscribe between check
        /// and raise cannot cause a null call.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<PtlDeviceExecuteProtocolEventArgs> ExecuteProtocol;
        protected virtual void OnExecuteProtocol(PtlDeviceExecuteProtocolEventArgs e) {
            EventHandler<PtlDeviceExecuteProtocolEventArgs> handler = this.ExecuteProtocol;
            if (handler != null) {
                EventDispatcher.Instance().RaiseGenericEvent<PtlDeviceExecuteProtocolEventArgs>(handler, this, e);
            }
        }
        internal void RaiseExecuteProtocol(PtlDeviceExecuteProtocolEventArgs e) {
            this.OnExecuteProtocol(e);
        }

        [field: NonSerialized]
        public event EventHandler<PtlDeviceErrorEventArgs> Error;
        protected virtual void OnError(PtlDeviceErrorEventArgs e) {
            // InError is set before Error handlers run, so InErrorChanged, if the value changed,
            // is raised first.
            this.InError = true;
            EventHandler<PtlDeviceErrorEventArgs> handler = this.Error;
            if (handler != null) {
                EventDispatcher.Instance().RaiseGenericEvent<PtlDeviceErrorEventArgs>(handler, this, e);
            }
        }
        internal void RaiseError(PtlDeviceErrorEventArgs e) {
            this.OnError(e);
        }

        [field: NonSerialized]
        public event EventHandler IsLockedChanged;
        protected virtual void OnIsLockedChanged(EventArgs e) {
            EventHandler handler = this.IsLockedChanged;
            if (handler != null) {
                EventDispatcher.Instance().RaiseEvent(handler, this, e);
            }
        }

        [field: NonSerialized]
        public event EventHandler InErrorChanged;
        protected virtual void OnInErrorChanged(EventArgs e) {
            EventHandler handler = this.InErrorChanged;
            if (handler != null) {
                EventDispatcher.Instance().RaiseEvent(handler, this, e);
            }
        }

        [field: NonSerialized]
        public event EventHandler AppearanceChanged;
        protected virtual void OnAppearanceChanged(EventArgs e) {
            EventHandler handler = this.AppearanceChanged;
            if (handler != null) {
                EventDispatcher.Instance().RaiseEvent(handler, this, e);
            }
        }
        internal void RaiseAppearanceChanged() {
            this.OnAppearanceChanged(EventArgs.Empty);
        }

        public virtual void ClearCommandQueue() {
            lock (this._syncRoot) {
                this._queuedCommands.Clear();
                this._heartbeats.Clear();
                this._deferredCommands.Clear();
            }
        }

        public virtual void ResetCommunicationStatistics() {
            // A new instance is assigned without locking; references taken earlier from
            // CommunicationStatistics keep their old counts.
            this._communicationStatistics = new CommunicationStatistics();
        }

        /// <summary>
        /// Nothing is sent here: the command is appended behind any queued ones, and any pending
        /// heartbeat is dropped so ProcessCommands sends the lock command instead.
        /// </summary>
        public virtual void Lock(LockStatus lockStatus) {
            UnicastLockProtocol lockProtocol = new UnicastLockProtocol();
            lockProtocol.SetLockStatus(lockStatus);
            LockResultCommand lockCommand = new LockResultCommand(lockProtocol);

            this.RemoveHeartbeat();

            lock (this._syncRoot) {
                this._queuedCommands.Add(lockCommand);
            }
        }

        public virtual void Refresh() {
            // Taking the execution lock makes Refresh wait for a running ProcessCommands; it then
            // re-sends the last confirmed lock status at the head of the queue, and does nothing
            // while IsLocked is still null.
            lock (this._lockExecutingCommand) {
                if (this.IsLocked.HasValue) {
                    UnicastLockProtocol refreshProtocol = new UnicastLockProtocol();
                    refreshProtocol.SetLockStatus(this.IsLocked.Value);
                    LockResultCommand refreshCommand = new LockResultCommand(refreshProtocol);
                    this.RemoveHeartbeat();

                    lock (this._syncRoot) {
                        this._queuedCommands.Insert(0, refreshCommand);
                    }
                }
            }
        }

        /// <summary>
        /// Order matters: queues are emptied first, statuses reset to null (raising change events
        /// if they had values), and only then is a LockStatus.Not command queued, so it is the sole
        /// queued command.
        /// </summary>
        public virtual void Initialize() {
            this.ClearCommandQueue();
            this.ResetCommunicationStatistics();
            this.IsLocked = null;
            this.InError = null;

            this.Lock(LockStatus.Not);
        }

        protected internal virtual bool TryAddHeartbeat() {
            // The command is built before the check and discarded when the device is busy or
            // already has a heartbeat; a true return means one was added.
            PtlCommand queryStatusCommand = new ProtocolWrapperCommand(new EnableCommand());
            lock (this._syncRoot) {
                if (this.CommandCount == 0 && this._heartbeats.Count == 0) {
                    this._heartbeats.Add(queryStatusCommand);
                    return true;
                } else {
                    return false;
                }
            }
        }

        protected internal virtual void RemoveHeartbeat() {
            lock (this._syncRoot) {
                this._heartbeats.Clear();
            }
        }

        /// <summary>
        /// Runs at most one queued lock command and one heartbeat per call and returns the merged
        /// statistics of the lock command; a failed command stays in place and is retried on the
        /// next call.
        /// </summary>
        internal virtual CommunicationStatistics ProcessCommands(ICommunicationClient communicationClient) {
            if (communicationClient == null) {
                throw new ArgumentNullException("communicationClient");
            }

            CommunicationStatistics result = null;

            lock (this._lockExecutingCommand) {
                LockResultCommand queuedCommand = null;
                lock (this._syncRoot) {
                    if (this._queuedCommands.Count > 0) {
                        // The cast requires every queued item to be a LockResultCommand; Lock and
                        // Refresh enqueue only that type.
                        queuedCommand = (LockResultCommand)this._queuedCommands[0];
                    }
                }
                if (queuedCommand != null) {
                    if (result == null) {
                        result = new CommunicationStatistics();
                    }

                    // Statistics are merged whether or not execution succeeded.
                    ExecutionResult commandResult = queuedCommand.Execute(this, communicationClient);
                    result.Merge(commandResult.GetStatistics());
                    if (commandResult.GetSuccess()) {
                        lock (this._syncRoot) {
                            // Removal is by reference, so the command is found even if Refresh
                            // inserted another one ahead of it.
                            this._queuedCommands.Remove(queuedCommand);
                        }
                        // IsLocked follows the status the command carried, and only after the
                        // device confirmed it.
                        this.IsLocked = ((UnicastLockProtocol)queuedCommand.Protocol).GetLockStatus();
                    }
                }

                PtlCommand heartbeat = null;
                lock (this._syncRoot) {
                    if (this._heartbeats.Count > 0) {
                        heartbeat = this._heartbeats[0];
                    }
                }
                // The heartbeat runs after any lock command; its statistics are not merged into
                // the result, and a failed heartbeat stays for the next call.
                if (heartbeat != null) {
                    var commandResult = heartbeat.Execute(this, communicationClient);
                    if (commandResult.GetSuccess()) {
                        lock (this._syncRoot) {
                            this._heartbeats.Remove(heartbeat);
                        }
                    }
                }
            }
            // Null when no lock command was queued, even if a heartbeat ran.
            return result;
        }
    }
}
