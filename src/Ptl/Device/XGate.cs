/*
 * Drives one gateway reached over TCP through ModbusClient objects: a set of RS485 buses, plus the
 * gateway's own light, input ports and output ports. StartUnicastCommandQueue creates one client
 * per bus and hands it to that bus. When the light or any port is configured, it also starts a
 * worker thread that drains this object's command queue. The public display, clear, refresh and
 * initialize methods only enqueue protocol objects. The worker sends the head item through
 * XGateUnicastCommunicationClient, removes it once it has executed, records the result in
 * CurrentAppearance and raises change events. An optional heartbeat thread polls bus 0 when it is
 * idle, and settings persist through IXmlSerializable in a fixed element order that ReadXml
 * depends on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Net;
using System.Threading;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using AddressMapping;
using Counters;
using EventDispatch;
using OutputPortProtocols;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Command;
using Ptl.Device.Communication.Protocol.XGateProtocols;
using Ptl.Device.Communication.XGateSettings;
using Ptl.Device.Log;
using Ptl.Device.Properties;
using XGateByteProtocols;
using XGateInputPortProtocols;
using XGateLightModeProtocols;
using XGateSerialPortProtocols;

namespace Ptl.Device
{
    using LightModeProtocol = XGateLightModeProtocols.LightModeProtocol;

    /// <summary>
    /// Every ModbusClient this class builds shares _transactionIdGenerator. Per-bus clients and the
    /// gateway unicast client use the constructor timeouts, while the broadcast and settings
    /// clients use fixed timeouts of their own.
    /// </summary>
    [Serializable]
    public class XGate : XChannelBase, IXmlSerializable
    {
        /// <summary>
        /// The same address as the literal passed by the parameterless constructor.
        /// </summary>
        public const string DefaultIPAddress = "192.168.0.10";

        /// <summary>
        /// 502 is the well-known Modbus TCP port. It is used when an endpoint is built from a bare
        /// address, and ToString leaves the port out when the endpoint uses it.
        /// </summary>
        public const int DefaultIPEndPointPort = 502;

        private IPEndPoint _ipEndPoint;

        /// <summary>
        /// XGateUnicastCommunicationClient_ConnectionError logs at most one connection error within
        /// each span of this length.
        /// </summary>
        private readonly TimeSpan _broadcastErrorLogSpan = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Starts at MinValue, so the first connection error is always logged whenever it happens.
        /// </summary>
        private DateTime _broadcastLogTime = DateTime.MinValue;

        /// <summary>
        /// One counter is handed to every client through SetTransactionIdGenerator, so all of this
        /// gateway's clients draw transaction ids from a single sequence.
        /// </summary>
        [NonSerialized]
        private WrappingCounter _transactionIdGenerator = new WrappingCounter();

        /// <summary>
        /// Guards only the lazy creation of _broadcastCommunicationClient.
        /// </summary>
        private object _syncRootXGateClients = new object();
        /// <summary>
        /// Seconds between heartbeat polls. The loop multiplies by 1000, so the default 15 becomes
        /// a 15000 ms sleep.
        /// </summary>
        private int _heartBeatTimeSpan = 15;
        /// <summary>
        /// Pending gateway commands, guarded by _syncRootCommandQueue. Index 0 is the next one
        /// sent, so Refresh and the input-port follow-up insert at 0 to jump the queue, while
        /// ordinary requests append.
        /// </summary>
        private Collection<IXGateProtocol> _unicastCommandQueue =
            new Collection<IXGateProtocol>();

        /// <summary>
        /// Held by the worker for a whole send cycle and by Refresh for its batch of inserts. This
        /// keeps a Refresh batch from landing in the middle of a send.
        /// </summary>
        private object _syncRootXGateCommandQueue = new object();

        /// <summary>
        /// One client per bus, added by StartUnicastCommandQueue and emptied by
        /// StopUnicastCommandQueue. Code that adds, removes or looks up entries locks on the
        /// dictionary itself.
        /// </summary>
        private Dictionary<RS485Bus, ModbusClient> _clients = new Dictionary<RS485Bus, ModbusClient>();

        [NonSerialized]
        private ModbusClient _broadcastCommunicationClient;

        /// <summary>
        /// HeartBeatThreadMain reads the field before every sleep, so a new value applies from the
        /// next interval without a restart.
        /// </summary>
        public int HeartBeatTimeSpan
        {
            get
            {
                return _heartBeatTimeSpan;
            }
            set
            {
                _heartBeatTimeSpan = value;
            }
        }

        private bool _enableHeartBeat;

        /// <summary>
        /// The setter only acts when the value really changes, so setting true twice does not start
        /// a second heartbeat thread. The field is assigned before StartHeartBeat runs, which the
        /// thread's loop condition needs.
        /// </summary>
        public bool EnableHeartBeat
        {
            get
            {
                return _enableHeartBeat;
            }
            set
            {
                if (_enableHeartBeat != value)
                {
                    _enableHeartBeat = value;
                    if (_enableHeartBeat)
                    {
                        StartHeartBeat();
                    }
                    else
                    {
                        StopHeartBeat();
                    }
                }
            }
        }

        private Thread _heartBeatThread;

        /// <summary>
        /// Only clients already in _clients are flagged here. Clients created later by
        /// StartUnicastCommandQueue are flagged there by checking _enableHeartBeat.
        /// </summary>
        private void StartHeartBeat()
        {
            foreach (ModbusClient client in _clients.Values)
            {
                client.SetHeartBeatTrue();
            }
            _heartBeatThread = new Thread(HeartBeatThreadMain);
            _heartBeatThread.IsBackground = true;
            _heartBeatThread.Start();
        }

        /// <summary>
        /// Any exception from clearing the client flags, aborting or joining is swallowed. Because
        /// the setter already cleared _enableHeartBeat, the loop still ends on its own at its next
        /// check.
        /// </summary>
        private void StopHeartBeat()
        {
            try
            {
                foreach (ModbusClient client in _clients.Values)
                {
                    client.SetHeartBeatFalse();
                }
                if (_heartBeatThread != null)
                {
                    _heartBeatThread.Abort();
                    _heartBeatThread.Join();
                }
            }
            catch (Exception)
            {
            }
            System.Threading.Thread.Sleep(1);
        }

        /// <summary>
        /// Only the first bus is polled. A SerialPortSettingsProtocol read goes out only when no
        /// device on that bus has queued commands, so the heartbeat does not add traffic while real
        /// work is pending.
        /// </summary>
        private void HeartBeatThreadMain()
        {
            while (_enableHeartBeat)
            {
                try
                {
                    if (this.Buses.Count > 0)
                    {
                        RS485Bus bus = this.Buses[0];
                        bool exists = false;
                        foreach (PtlDevice device in bus.Devices)
                        {
                            if (device.CommandCount > 0)
                            {
                                exists = true;
                                break;
                            }
                        }
                        if (!exists)
                        {
                            ModbusClient unicastClient;
                            // _clients is changed by start and stop on other threads, so the
                            // lookup is done under its lock. If the queue was never started, the
                            // indexer throws KeyNotFoundException, which the catch below logs
                            // before retrying.
                            lock (this._clients)
                            {
                                unicastClient = this._clients[bus];
                            }
                            SerialPortSettingsProtocol protocol = new SerialPortSettingsProtocol();
                            unicastClient.Execute<SerialPortSettings>(protocol);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.Write(this.IPEndPoint.ToString() + ": ", ex.ToString(), LogLevel.Error);
                }
                // The sleep follows every attempt, failed or skipped, so errors are logged at most
                // once per interval.
                System.Threading.Thread.Sleep(this._heartBeatTimeSpan * 1000);
            }
        }

        public XGate() : this("192.168.0.10")
        {
        }

        public XGate(string ip) : this(ip, 4)
        {
        }

        public XGate(string ip, byte busCount) : this(IPAddress.Parse(ip), busCount)
        {
        }

        public XGate(IPAddress ipAddress) : this(ipAddress, 4)
        {
        }

        public XGate(IPAddress ipAddress, byte busCount) : this(new IPEndPoint(ipAddress, DefaultIPEndPointPort), busCount)
        {
        }

        public XGate(IPEndPoint ipEndPoint) : this(ipEndPoint, 4)
        {
        }

        public XGate(IPEndPoint ipEndPoint, byte busCount) : this(ipEndPoint, busCount, 1000, 500, 500)
        {
        }

        public XGate(IPEndPoint ipEndPoint, byte busCount, int connectTimeoutInMilliseconds, int sendTimeoutInMilliseconds, int receiveTimeoutInMilliseconds) : this(ipEndPoint, busCount, connectTimeoutInMilliseconds, sendTimeoutInMilliseconds, receiveTimeoutInMilliseconds, 0, DefaultRS485AddressMapper.Original)
        {
        }

        /// <summary>
        /// Rejects a null endpoint and builds busCount empty buses. Nothing connects and no thread
        /// starts until StartUnicastCommandQueue or a client getter is called.
        /// </summary>
        public XGate(IPEndPoint ipEndPoint, byte busCount, int connectTimeoutInMilliseconds, int sendTimeoutInMilliseconds, int receiveTimeoutInMilliseconds, int throttleSleepMilliseconds, DefaultRS485AddressMapper defaultRS485AddressMapper)
        {
            if (ipEndPoint == null)
            {
                throw new ArgumentNullException("ipEndPoint");
            }
            this._ipEndPoint = ipEndPoint;
            base.Buses = new RS485BusCollection(busCount);
            this._connectTimeoutInMilliseconds = connectTimeoutInMilliseconds;
            this._sendTimeoutInMilliseconds = sendTimeoutInMilliseconds;
            this._receiveTimeoutInMilliseconds = receiveTimeoutInMilliseconds;
            base.ThrottleSleepMilliseconds = throttleSleepMilliseconds;
            this._defaultRS485AddressMapper = defaultRS485AddressMapper;
        }

        /// <summary>
        /// Clients not yet created pick up the new endpoint when they are built. Clients already
        /// built were given the previous one.
        /// </summary>
        public IPEndPoint IPEndPoint
        {
            get
            {
                return this._ipEndPoint;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                this._ipEndPoint = value;
            }
        }

        private int _connectTimeoutInMilliseconds;

        /// <summary>
        /// These timeouts can be set only through the constructor or ReadXml.
        /// </summary>
        public int ConnectTimeoutInMilliseconds
        {
            get
            {
                return this._connectTimeoutInMilliseconds;
            }
        }

        private int _sendTimeoutInMilliseconds;

        public int SendTimeoutInMilliseconds
        {
            get
            {
                return this._sendTimeoutInMilliseconds;
            }
        }

        private int _receiveTimeoutInMilliseconds;

        public int ReceiveTimeoutInMilliseconds
        {
            get
            {
                return this._receiveTimeoutInMilliseconds;
            }
        }

        private DefaultRS485AddressMapper _defaultRS485AddressMapper;

        /// <summary>
        /// Read only by the parameterless StartUnicastCommandQueue, so a change applies at the next
        /// start.
        /// </summary>
        public DefaultRS485AddressMapper DefaultRS485AddressMapper
        {
            get
            {
                return this._defaultRS485AddressMapper;
            }
            set
            {
                this._defaultRS485AddressMapper = value;
            }
        }

        /// <summary>
        /// Double-checked lazy creation under _syncRootXGateClients. The client uses bus index 0
        /// and fixed 100/1000/100 ms timeouts, whatever the constructor received.
        /// </summary>
        public override ICommunicationClient BroadcastCommunicationClient
        {
            get
            {
                if (this._broadcastCommunicationClient == null)
                {
                    lock (this._syncRootXGateClients)
                    {
                        if (this._broadcastCommunicationClient == null)
                        {
                            this._broadcastCommunicationClient = new ModbusClient(this._ipEndPoint, 0, 100, 1000, 100);
                            this._broadcastCommunicationClient.SetTransactionIdGenerator(this._transactionIdGenerator);
                            this._broadcastCommunicationClient.ConnectionError += this._broadcastCommunicationClient_ConnectionError;
                        }
                    }
                }
                return this._broadcastCommunicationClient;
            }
        }

        /// <summary>
        /// Logs every broadcast connection error, unlike the throttled unicast handler.
        /// </summary>
        private void _broadcastCommunicationClient_ConnectionError(object sender, ConnectionErrorEventArgs e)
        {
            Logger.Instance.Write(((ICommunicationClient)sender).Name, e.Exception.ToString(), LogLevel.Error);
        }

        /// <summary>
        /// Resolves the address mapping from the DefaultRS485AddressMapper value at call time.
        /// </summary>
        public override void StartUnicastCommandQueue()
        {
            this.StartUnicastCommandQueue(RS485MapperFactory.GetAddressMapping(this._defaultRS485AddressMapper));
        }

        /// <summary>
        /// Starts the gateway worker first, then gives each bus a fresh client. Dictionary.Add
        /// throws on a bus that is already present, so a second start needs a
        /// StopUnicastCommandQueue in between.
        /// </summary>
        public void StartUnicastCommandQueue(MapRS485Address mapRS485Address)
        {
            this.InitializeXGateCommunicationClients();
            foreach (RS485Bus bus in base.Buses)
            {
                ModbusClient unicastClient = new ModbusClient(this._ipEndPoint, bus.Index, this._connectTimeoutInMilliseconds, this._sendTimeoutInMilliseconds, this._receiveTimeoutInMilliseconds, mapRS485Address);
                unicastClient.SetTransactionIdGenerator(this._transactionIdGenerator);
                if (this._enableHeartBeat)
                {
                    unicastClient.SetHeartBeatTrue();
                }
                bus.StartUnicastCommandQueue(unicastClient, base.ThrottleSleepMilliseconds);
                lock (this._clients)
                {
                    this._clients.Add(bus, unicastClient);
                }
            }
            // Uses the endpoint text as the log source through ToString.
            Logger.Instance.Write(this.ToString(), string.Format(CultureInfo.CurrentCulture, Resources.XGateStartFormat, new object[]
            {
                this._ipEndPoint
            }), LogLevel.Information);
        }

        /// <summary>
        /// Signals the worker to quit and stops every bus queue before disposing the clients those
        /// queues use. It then empties _clients so a later start can add them again. Commands still
        /// in _unicastCommandQueue are kept, and XGateUnicastCommunicationClient is not disposed
        /// here, so both carry over to the next start.
        /// </summary>
        public override void StopUnicastCommandQueue(bool waitExecuteThreadQuit)
        {
            this.ClearXGateCommandQueue(waitExecuteThreadQuit);
            foreach (RS485Bus bus in base.Buses)
            {
                bus.StopUnicastCommandQueue(waitExecuteThreadQuit);
            }
            foreach (ModbusClient client in this._clients.Values)
            {
                client.Dispose();
            }
            lock (this._clients)
            {
                this._clients.Clear();
            }
            Logger.Instance.Write(this.ToString(), string.Format(CultureInfo.CurrentCulture, Resources.XGateStopFormat, new object[]
            {
                this._ipEndPoint
            }), LogLevel.Information);
        }

        public override string ToString()
        {
            if (this._ipEndPoint.Port == DefaultIPEndPointPort)
            {
                return this._ipEndPoint.Address.ToString();
            }
            return this._ipEndPoint.ToString();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public XmlSchema GetSchema()
        {
            return null;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            XmlSerializer busSerializer = new XmlSerializer(typeof(RS485BusCollection));
            writer.WriteStartElement("TcpClient");
            writer.WriteStartElement("IPAddress");
            writer.WriteValue(this.IPEndPoint.Address.ToString());
            writer.WriteEndElement();
            writer.WriteStartElement("Port");
            writer.WriteValue(this.IPEndPoint.Port);
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteStartElement("EnableLight");
            writer.WriteValue(this.EnableLight);
            writer.WriteEndElement();
            writer.WriteStartElement("InputPortsCount");
            writer.WriteValue(this.InputPortsCount);
            writer.WriteEndElement();
            writer.WriteStartElement("OutputPortsCount");
            writer.WriteValue(this.OutputPortsCount);
            writer.WriteEndElement();
            writer.WriteStartElement("ConnectTimeoutInMilliseconds");
            writer.WriteValue(this.ConnectTimeoutInMilliseconds);
            writer.WriteEndElement();
            writer.WriteStartElement("SendTimeoutInMilliseconds");
            writer.WriteValue(this.SendTimeoutInMilliseconds);
            writer.WriteEndElement();
            writer.WriteStartElement("ReceiveTimeoutInMilliseconds");
            writer.WriteValue(this.ReceiveTimeoutInMilliseconds);
            writer.WriteEndElement();
            writer.WriteStartElement("ThrottleSleepMilliseconds");
            writer.WriteValue(base.ThrottleSleepMilliseconds);
            writer.WriteEndElement();
            writer.WriteStartElement("DefaultRS485AddressMapper");
            // Stored as the enum's integer value and cast back in ReadXml.
            writer.WriteValue((int)this.DefaultRS485AddressMapper);
            writer.WriteEndElement();
            // Always written, as an empty element when Remarks is null or empty. ReadXml handles
            // that empty form.
            writer.WriteStartElement("Remarks");
            if (!string.IsNullOrEmpty(this.Remarks))
            {
                writer.WriteValue(this.Remarks);
            }
            writer.WriteEndElement();
            writer.WriteStartElement("InputPortCollectPeriod");
            writer.WriteValue(this.InputPortCollectPeriod);
            writer.WriteEndElement();
            busSerializer.Serialize(writer, this.Buses);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            XmlSerializer busSerializer = new XmlSerializer(typeof(RS485BusCollection));
            reader.ReadStartElement();
            reader.ReadStartElement();
            reader.ReadStartElement();
            string address = reader.ReadContentAsString();
            reader.ReadEndElement();
            reader.ReadStartElement();
            int port = reader.ReadContentAsInt();
            reader.ReadEndElement();
            reader.ReadEndElement();
            // IPAddress.Parse throws FormatException on text that is not an address.
            IPAddress ipAddress = IPAddress.Parse(address);
            this.IPEndPoint = new IPEndPoint(ipAddress, port);
            if (reader.Name == "EnableLight")
            {
                reader.ReadStartElement();
                this.EnableLight = reader.ReadContentAsBoolean();
                reader.ReadEndElement();
            }
            if (reader.Name == "InputPortsCount")
            {
                reader.ReadStartElement();
                // The cast keeps only the low byte, so 300 becomes 44. The setter then resizes the
                // appearance list to that count.
                this.InputPortsCount = (byte)reader.ReadContentAsInt();
                reader.ReadEndElement();
            }
            if (reader.Name == "OutputPortsCount")
            {
                reader.ReadStartElement();
                this.OutputPortsCount = (byte)reader.ReadContentAsInt();
                reader.ReadEndElement();
            }
            if (reader.Name == "ConnectTimeoutInMilliseconds")
            {
                reader.ReadStartElement();
                // Assigned to the fields directly, because these timeouts have no public setters.
                this._connectTimeoutInMilliseconds = reader.ReadContentAsInt();
                reader.ReadEndElement();
            }
            if (reader.Name == "SendTimeoutInMilliseconds")
            {
                reader.ReadStartElement();
                this._sendTimeoutInMilliseconds = reader.ReadContentAsInt();
                reader.ReadEndElement();
            }
            if (reader.Name == "ReceiveTimeoutInMilliseconds")
            {
                reader.ReadStartElement();
                this._receiveTimeoutInMilliseconds = reader.ReadContentAsInt();
                reader.ReadEndElement();
            }
            if (reader.Name == "ThrottleSleepMilliseconds")
            {
                reader.ReadStartElement();
                base.ThrottleSleepMilliseconds = reader.ReadContentAsInt();
                reader.ReadEndElement();
            }
            if (reader.Name == "DefaultRS485AddressMapper")
            {
                reader.ReadStartElement();
                this.DefaultRS485AddressMapper = (DefaultRS485AddressMapper)reader.ReadContentAsInt();
                reader.ReadEndElement();
            }
            if (reader.Name == "Remarks")
            {
                // The empty form written for blank remarks has no content to read, so Read just
                // steps past it and leaves Remarks unchanged.
                if (reader.IsEmptyElement)
                {
                    reader.Read();
                }
                else
                {
                    reader.ReadStartElement();
                    base.Remarks = reader.ReadContentAsString();
                    reader.ReadEndElement();
                }
            }
            if (reader.Name == "InputPortCollectPeriod")
            {
                reader.ReadStartElement();
                this.InputPortCollectPeriod = reader.ReadContentAsInt();
                reader.ReadEndElement();
            }
            // Replaces the whole bus collection with the deserialized one, then closes the wrapper
            // opened at the start.
            base.Buses = (RS485BusCollection)busSerializer.Deserialize(reader);
            reader.ReadEndElement();
        }

        protected override void Dispose(bool disposing)
        {
            // Managed fields are nulled only when disposing. The clients below are disposed on the
            // finalizer path too. The heartbeat thread is stopped first, as it uses them.
            this.EnableHeartBeat = false;
            base.Dispose(disposing);
            if (disposing)
            {
                this._ipEndPoint = null;
                this._transactionIdGenerator = null;
                this._syncRootXGateClients = null;
                this._syncRootXGateSettingsExecutor = null;
                this._xgateSettingsExecutor = null;
                this._syncRootXGateClientController = null;
                this._syncRootCommandQueue = null;
                this._unicastCommandQueue = null;
                this._syncRootXGateCommandQueue = null;
                this._xgateCommandQueueThread = null;
                this._currentAppearance = null;
            }
            if (this._clients != null)
            {
                foreach (ModbusClient client in this._clients.Values)
                {
                    client.Dispose();
                }
                this._clients = null;
            }
            // Each lazily created client is disposed only if its getter was ever called. Otherwise
            // the field is still null and there is nothing to release.
            if (this._broadcastCommunicationClient != null)
            {
                this._broadcastCommunicationClient.Dispose();
                this._broadcastCommunicationClient = null;
            }
            if (this._xgateSettingsCommunicationClient != null)
            {
                this._xgateSettingsCommunicationClient.Dispose();
                this._xgateSettingsCommunicationClient = null;
            }
            if (this._xgateUnicastCommunicationClient != null)
            {
                this._xgateUnicastCommunicationClient.Dispose();
                this._xgateUnicastCommunicationClient = null;
            }
        }

        /// <summary>
        /// Passes false, so only the client disposal runs and the managed fields are left as they
        /// are.
        /// </summary>
        ~XGate()
        {
            this.Dispose(false);
        }

        [field: NonSerialized]
        public event EventHandler<XGateInputPortStatusChangedEventArgs> InputPortStatusChanged;

        /// <summary>
        /// The handler is copied to a local first, so a handler removed on another thread cannot
        /// become null between the check and the raise. This is raised from the worker thread.
        /// </summary>
        protected virtual void OnInputPortStatusChanged(XGateInputPortStatusChangedEventArgs e)
        {
            EventHandler<XGateInputPortStatusChangedEventArgs> recv = this.InputPortStatusChanged;
            if (recv != null)
            {
                EventDispatcher.Instance().RaiseGenericEvent<XGateInputPortStatusChangedEventArgs>(recv, this, e);
            }
        }

        [field: NonSerialized]
        public event EventHandler AppearanceChanged;

        protected virtual void OnAppearanceChanged(EventArgs e)
        {
            EventHandler recv = this.AppearanceChanged;
            if (recv != null)
            {
                EventDispatcher.Instance().RaiseEvent(recv, this, e);
            }
        }

        /// <summary>
        /// Shared by both settings getters below. SettingsExecutor calls
        /// SettingsExecutorCommunicationClient while already holding it, which works because
        /// Monitor locks are reentrant on the same thread.
        /// </summary>
        private object _syncRootXGateSettingsExecutor = new object();

        [NonSerialized]
        private ModbusClient _xgateSettingsCommunicationClient;

        /// <summary>
        /// Double-checked lazy creation with bus index 0 and fixed 1000/5000/5000 ms timeouts. Each
        /// of its connection errors is logged.
        /// </summary>
        public ModbusClient SettingsExecutorCommunicationClient
        {
            get
            {
                if (this._xgateSettingsCommunicationClient == null)
                {
                    lock (this._syncRootXGateSettingsExecutor)
                    {
                        if (this._xgateSettingsCommunicationClient == null)
                        {
                            this._xgateSettingsCommunicationClient = new ModbusClient(this._ipEndPoint, 0, 1000, 5000, 5000);
                            this._xgateSettingsCommunicationClient.SetTransactionIdGenerator(this._transactionIdGenerator);
                            this._xgateSettingsCommunicationClient.ConnectionError += this._xgateSettingsCommunicationClient_ConnectionError;
                        }
                    }
                }
                return this._xgateSettingsCommunicationClient;
            }
        }

        [NonSerialized]
        private XGateSettingsExecutor _xgateSettingsExecutor;

        /// <summary>
        /// Built on first use around SettingsExecutorCommunicationClient, so that client is created
        /// too if it does not exist yet.
        /// </summary>
        public XGateSettingsExecutor SettingsExecutor
        {
            get
            {
                if (this._xgateSettingsExecutor == null)
                {
                    lock (this._syncRootXGateSettingsExecutor)
                    {
                        if (this._xgateSettingsExecutor == null)
                        {
                            this._xgateSettingsExecutor = new XGateSettingsExecutor(this.SettingsExecutorCommunicationClient);
                        }
                    }
                }
                return this._xgateSettingsExecutor;
            }
        }

        private object _syncRootXGateClientController = new object();

        [NonSerialized]
        private ModbusClient _xgateUnicastCommunicationClient;

        /// <summary>
        /// The client the gateway worker uses for every command. It is created lazily with the
        /// constructor timeouts, and its connection errors go through the throttled handler.
        /// </summary>
        public ModbusClient XGateUnicastCommunicationClient
        {
            get
            {
                if (this._xgateUnicastCommunicationClient == null)
                {
                    lock (this._syncRootXGateClientController)
                    {
                        if (this._xgateUnicastCommunicationClient == null)
                        {
                            this._xgateUnicastCommunicationClient = new ModbusClient(this._ipEndPoint, 0, this._connectTimeoutInMilliseconds, this._sendTimeoutInMilliseconds, this._receiveTimeoutInMilliseconds);
                            this._xgateUnicastCommunicationClient.SetTransactionIdGenerator(this._transactionIdGenerator);
                            this._xgateUnicastCommunicationClient.ConnectionError += this.XGateUnicastCommunicationClient_ConnectionError;
                        }
                    }
                }
                return this._xgateUnicastCommunicationClient;
            }
        }

        private void _xgateSettingsCommunicationClient_ConnectionError(object sender, ConnectionErrorEventArgs e)
        {
            Logger.Instance.Write(((ICommunicationClient)sender).Name, e.Exception.ToString(), LogLevel.Error);
        }

        /// <summary>
        /// Drops errors that arrive within one minute of the last logged one. For errors at 0 s, 30
        /// s and 61 s, only those at 0 s and 61 s are written.
        /// </summary>
        private void XGateUnicastCommunicationClient_ConnectionError(object sender, ConnectionErrorEventArgs e)
        {
            if (DateTime.Now - _broadcastLogTime > _broadcastErrorLogSpan)
            {
                Logger.Instance.Write(((ICommunicationClient)sender).Name, e.Exception.ToString(), LogLevel.Error);
                _broadcastLogTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Counts only gateway-level commands, including queued input-port reads. The per-bus
        /// device queues are not included.
        /// </summary>
        public int CommandCount
        {
            get
            {
                return this._unicastCommandQueue.Count;
            }
        }

        private bool _enableLight;

        public bool EnableLight
        {
            get
            {
                return this._enableLight;
            }
            set
            {
                this._enableLight = value;
            }
        }

        private byte _inputPortsCount;

        /// <summary>
        /// Resizes InputPortStatuses to match, padding with null for "not yet read" or trimming
        /// from the end. Going from 2 to 4 ports adds two nulls. The worker only queues reads for
        /// indexes below this count.
        /// </summary>
        public byte InputPortsCount
        {
            get
            {
                return this._inputPortsCount;
            }
            set
            {
                this._inputPortsCount = value;
                
				while (this._currentAppearance.InputPortStatuses.Count < this._inputPortsCount)
				{
					this._currentAppearance.InputPortStatuses.Add(null);
				}
				while (this._currentAppearance.InputPortStatuses.Count > this._inputPortsCount)
				{
					this._currentAppearance.InputPortStatuses.RemoveAt(this._currentAppearance.InputPortStatuses.Count - 1);
				}
            }
        }

        private byte _outputPortsCount;

        /// <summary>
        /// Resizes OutputPortStatuses, padding with default-constructed statuses. The worker
        /// records an executed output command at its PortIndex. An index at or above this count
        /// makes that lookup throw after the command has been sent and removed, and the error is
        /// logged.
        /// </summary>
        public byte OutputPortsCount
        {
            get
            {
                return this._outputPortsCount;
            }
            set
            {
                this._outputPortsCount = value;
                
				while (this._currentAppearance.OutputPortStatuses.Count < this._outputPortsCount)
				{
					this._currentAppearance.OutputPortStatuses.Add(new OutputPortStatus());
				}
				while (this._currentAppearance.OutputPortStatuses.Count > this._outputPortsCount)
				{
					this._currentAppearance.OutputPortStatuses.RemoveAt(this._currentAppearance.OutputPortStatuses.Count - 1);
				}
            }
        }

        private int _inputPortCollectPeriod;

        /// <summary>
        /// Milliseconds the worker sleeps after each input-port read, success or failure, while it
        /// still holds _syncRootXGateCommandQueue.
        /// </summary>
        public int InputPortCollectPeriod
        {
            get
            {
                return this._inputPortCollectPeriod;
            }
            set
            {
                this._inputPortCollectPeriod = value;
            }
        }

        private bool _enableCollectInputPorts;

        /// <summary>
        /// Not serialized, so it is always false after ReadXml. It is read on each worker cycle:
        /// true keeps one round of reads queued, and false purges any queued reads.
        /// </summary>
        [SoapIgnore]
        [XmlIgnore]
        public bool EnableCollectInputPorts
        {
            get
            {
                return this._enableCollectInputPorts;
            }
            set
            {
                this._enableCollectInputPorts = value;
            }
        }

        /// <summary>
        /// Holds the state confirmed by commands that executed successfully, not merely the state
        /// that was requested. Refresh replays it.
        /// </summary>
        private XGateAppearance _currentAppearance = new XGateAppearance();

        public XGateAppearance CurrentAppearance
        {
            get
            {
                return this._currentAppearance;
            }
        }

        private object _syncRootCommandQueue = new object();

        [NonSerialized]
        private Thread _xgateCommandQueueThread;

        private void InitializeXGateCommunicationClients()
        {
            if (this._enableLight || this._inputPortsCount > 0 || this._outputPortsCount > 0)
            {
                this._xgateCommandQueueThread = new Thread(this.XGateCommandQueueThread);
                this._xgateCommandQueueThread.Name = string.Format(CultureInfo.InvariantCulture, "[{0}] {1}", new object[]
                {
                    base.GetType().FullName,
                    this
                });
                this._xgateCommandQueueThread.IsBackground = true;
                this._quit = false;
                this._xgateCommandQueueThread.Start();
            }
        }

        /// <summary>
        /// This stops the worker but leaves the queued commands in place. Nulling the field also
        /// ends a worker that is not joined, because its loop checks that it is still the current
        /// thread.
        /// </summary>
        private void ClearXGateCommandQueue(bool waitExecuteThreadQuit)
        {
            if (this._xgateCommandQueueThread != null)
            {
                this._quit = true;
                if (waitExecuteThreadQuit)
                {
                    try
                    {
                        this._xgateCommandQueueThread.Join();
                    }
                    catch
                    {
                    }
                }
                this._xgateCommandQueueThread = null;
            }
        }

        /// <summary>
        /// Appends to the tail, so earlier commands go first. CurrentAppearance changes only after
        /// the worker has executed the command.
        /// </summary>
        public void DisplayLight(LightMode lightMode)
        {
            LightModeProtocol command = new LightModeProtocol();
            command.LightMode = lightMode;
            lock (this._syncRootCommandQueue)
            {
                this._unicastCommandQueue.Add(command);
            }
        }

        public void ClearLight()
        {
            // No mode is set, so the protocol's default LightMode is sent. The worker logs it as a
            // clear when its color is Off.
            LightModeProtocol command = new LightModeProtocol();
            lock (this._syncRootCommandQueue)
            {
                this._unicastCommandQueue.Add(command);
            }
        }

        /// <summary>
        /// Returns the live collection, not a copy, and the worker writes into it as reads
        /// complete.
        /// </summary>
        public Collection<InputPortStatus?> GetInputPortStatuses()
        {
            return this._currentAppearance.InputPortStatuses;
        }

        /// <summary>
        /// Returns null both for an index past the configured ports and for a port that has not
        /// been read yet.
        /// </summary>
        public InputPortStatus? GetInputPortStatus(byte portIndex)
        {
            if (portIndex < this._currentAppearance.InputPortStatuses.Count)
            {
                return this._currentAppearance.InputPortStatuses[portIndex];
            }
            return null;
        }

        /// <summary>
        /// The same as SetOutputPort with ON set to true and the given blink settings.
        /// </summary>
        public void DisplayOutputPort(byte portIndex, LightOnOffPeriod onOffPeriod, LightOnOffRatio onOffRatio)
        {
            OutputPortStatus status = new OutputPortStatus();
            status.ON = true;
            status.OnOffPeriod = onOffPeriod;
            status.OnOffRatio = onOffRatio;
            this.SetOutputPort(portIndex, status);
        }

        /// <summary>
        /// Sends a default-constructed status, so ON and the blink settings take their type
        /// defaults.
        /// </summary>
        public void ClearOutputPort(byte portIndex)
        {
            OutputPortStatus status = new OutputPortStatus();
            this.SetOutputPort(portIndex, status);
        }

        public void SetOutputPort(byte portIndex, OutputPortStatus status)
        {
            OutputPortProtocol command = new OutputPortProtocol();
            command.PortIndex = portIndex;
            command.Status = status;
            lock (this._syncRootCommandQueue)
            {
                this._unicastCommandQueue.Add(command);
            }
        }

        public void Query()
        {
        }

        /// <summary>
        /// Re-sends the recorded appearance ahead of everything already queued. Each Insert(0) goes
        /// in front of the previous one, so with 3 output ports the head becomes port 2, port 1,
        /// port 0, then the light, then the older commands. The light is replayed only when
        /// EnableLight is set.
        /// </summary>
        public void Refresh()
        {
            lock (this._syncRootXGateCommandQueue)
            {
                if (this._enableLight)
                {
                    LightModeProtocol command = new LightModeProtocol();
                    // The recorded light is cloned, so the command does not share an object with
                    // CurrentAppearance, which the worker replaces on success.
                    command.LightMode = CurrentAppearance.Light.Clone();
                    lock (this._syncRootCommandQueue)
                    {
                        this._unicastCommandQueue.Insert(0, command);
                    }
                }
                for (byte i = 0; i < this._currentAppearance.OutputPortStatuses.Count; i++)
                {
                    OutputPortStatus outputPortStatus = this._currentAppearance.OutputPortStatuses[i];
                    OutputPortProtocol command = new OutputPortProtocol();
                    command.PortIndex = i;
                    command.Status.ON = outputPortStatus.ON;
                    command.Status.OnOffPeriod = outputPortStatus.OnOffPeriod;
                    command.Status.OnOffRatio = outputPortStatus.OnOffRatio;
                    lock (this._syncRootCommandQueue)
                    {
                        this._unicastCommandQueue.Insert(0, command);
                    }
                }
            }
        }

        /// <summary>
        /// This also drops pending input reads. If collection is on, the worker queues a new round
        /// on its next cycle.
        /// </summary>
        public void ClearCommandQueue()
        {
            lock (this._syncRootCommandQueue)
            {
                this._unicastCommandQueue.Clear();
            }
        }

        /// <summary>
        /// Empties the queue first, so only the clearing commands remain: light off if enabled,
        /// then each output port in order from 0. CurrentAppearance is updated only after the
        /// worker executes them.
        /// </summary>
        public void Initialize()
        {
            this.ClearCommandQueue();
            if (this._enableLight)
            {
                this.ClearLight();
            }
            for (byte i = 0; i < this.OutputPortsCount; i++)
            {
                this.ClearOutputPort(i);
            }
        }

        private bool _quit;

        /// <summary>
        /// Each cycle peeks at the queue head under both locks, executes it outside
        /// _syncRootCommandQueue so callers can keep enqueuing, and removes it only after it runs.
        /// A command whose Execute throws stays at the head and is tried again on the next cycle.
        /// </summary>
        private void XGateCommandQueueThread()
        {
            string name = this.XGateUnicastCommunicationClient.Name;
            // A thread left behind by a stop that did not wait ends once another has taken its place.
            while (!this._quit && this._xgateCommandQueueThread == Thread.CurrentThread)
            {
                // Held for the whole cycle, including sends and the collect-period sleep, so
                // Refresh waits until the cycle ends.
                lock (this._syncRootXGateCommandQueue)
                {
                    IXGateProtocol protocol;
                    lock (this._syncRootCommandQueue)
                    {
                        // Reads come in rounds. A new round is queued only when no
                        // InputPortStatusProtocol remains. With 3 ports, reads for 0, 1 and 2 are
                        // appended and sent on later cycles, and the round repeats once port 2's
                        // read is removed.
                        if (this._enableCollectInputPorts)
                        {
                            if (this._inputPortsCount > 0)
                            {
                                bool hasExists = false;
					            for (int i = this._unicastCommandQueue.Count - 1; i >= 0; i--)
					            {
						            if (this._unicastCommandQueue[i] is InputPortStatusProtocol)
						            {
							            hasExists = true;
							            break;
						            }
					            }
					            if (!hasExists)
					            {
						            for (byte i = 0; i < this._inputPortsCount; i++)
						            {
							            InputPortStatusProtocol txCommand = new InputPortStatusProtocol();
							            txCommand.Value = i;
							            this._unicastCommandQueue.Add(txCommand);
						            }
					            }
                            }
                        }
                        else
                        {
					        // Walks backward so each RemoveAt does not shift entries still to be
					        // checked.
					        for (int i = this._unicastCommandQueue.Count - 1; i >= 0; i--)
					        {
						        if (this._unicastCommandQueue[i] is InputPortStatusProtocol)
						        {
							        this._unicastCommandQueue.RemoveAt(i);
						        }
					        }
				        }
                        protocol = null;
                        if (this._unicastCommandQueue.Count > 0)
                        {
                            protocol = this._unicastCommandQueue[0];
                        }
                    }
                    if (protocol != null)
                    {
                        LightModeProtocol displayLightProtocol = protocol as LightModeProtocol;
                        InputPortStatusProtocol collectInputPortProtocol = protocol as InputPortStatusProtocol;
                        // Checked after the input-port read in the else-if chain below, so a
                        // protocol that matches both casts is handled as a read.
                        ByteValueProtocol clearInputPortProtocol = protocol as ByteValueProtocol;
                        OutputPortProtocol setOutputPortProtocol = protocol as OutputPortProtocol;
                        try
                        {
                            InputPortStatus? status = null;
                            if (collectInputPortProtocol != null)
                            {
                                // Only reads need a result, so they use the typed Execute. Every
                                // other protocol is sent without reading a value back.
                                status = this.XGateUnicastCommunicationClient.Execute<InputPortStatus?>(collectInputPortProtocol);
                            }
                            else
                            {
                                this.XGateUnicastCommunicationClient.Execute(protocol);
                            }
                            lock (this._syncRootCommandQueue)
                            {
                                this._unicastCommandQueue.Remove(protocol);
                            }
                            bool changed = false;
                            if (displayLightProtocol != null)
                            {
                                // Change detection compares the byte encodings. The appearance
                                // keeps a clone so later edits to the command's object cannot
                                // alter it.
                                if (this.CurrentAppearance.Light.ToByte() != displayLightProtocol.LightMode.ToByte())
                                {
                                    changed = true;
                                }
                                this.CurrentAppearance.Light = displayLightProtocol.LightMode.Clone();
                                if (displayLightProtocol.LightMode.Color == LightColor.Off)
                                {
                                    string successfulText = Resources.ClearXGateSuccessfulResultLight;
                                    Logger.Instance.Write(name, successfulText, LogLevel.Information);
                                }
                                else
                                {
                                    string successfulText = string.Format(CultureInfo.CurrentCulture, Resources.DisplayXGateLightSuccessfulResultFormat, new object[]
                                    {
                                        displayLightProtocol.LightMode.Color,
                                        displayLightProtocol.LightMode.Period,
                                        displayLightProtocol.LightMode.Ratio
                                    });
                                    Logger.Instance.Write(name, successfulText, LogLevel.Information);
                                }
                            }
                            else if (collectInputPortProtocol != null)
                            {
                                byte index = collectInputPortProtocol.Value;
                                InputPortStatus? oldValue = this.CurrentAppearance.InputPortStatuses[index];
                                InputPortStatus? newValue = status;
                                // Acts only when the read differs from the stored value. A
                                // LowToHigh or HighToLow result puts a ByteValueProtocol for the
                                // same port at the head, so it is sent next, before the rest of
                                // the round. Its success is logged with the clear-input-port text.
                                if (oldValue != newValue)
                                {
                                    if (status != null)
                                    {
                                        if (status == InputPortStatus.LowToHigh || status == InputPortStatus.HighToLow)
                                        {
                                            ByteValueProtocol verifyInputPortProtocol = new ByteValueProtocol();
                                            verifyInputPortProtocol.Value = index;
                                            lock (this._syncRootCommandQueue)
                                            {
                                                this._unicastCommandQueue.Insert(0, verifyInputPortProtocol);
                                            }
                                        }
                                    }
                                    changed = true;
                                    this.CurrentAppearance.InputPortStatuses[index] = status;
                                    // A null result is still stored and counted as a change, but
                                    // it raises no InputPortStatusChanged and writes no log.
                                    if (status != null)
                                    {
                                        XGateInputPortStatusChangedEventArgs statusChangedEventArgs = new XGateInputPortStatusChangedEventArgs();
                                        statusChangedEventArgs.PortIndex = index;
                                        statusChangedEventArgs.Status = status.Value;
                                        this.OnInputPortStatusChanged(statusChangedEventArgs);
                                        string successfulText = string.Format(CultureInfo.CurrentCulture, Resources.CollectInputPortSuccessfulResultFormat, new object[]
                                        {
                                            status
                                        });
                                        Logger.Instance.Write(name, successfulText, LogLevel.Information);
                                    }
                                }
                            }
                            else if (clearInputPortProtocol != null)
                            {
                                string successfulText = string.Format(CultureInfo.CurrentCulture, Resources.ClearInputPortSuccessfulResultFormat, new object[]
                                {
                                    (InputPortName)clearInputPortProtocol.Value
                                });
                                Logger.Instance.Write(name, successfulText, LogLevel.Information);
                            }
                            else if (setOutputPortProtocol != null)
                            {
                                // The fields are copied into a new status, so the stored entry
                                // does not share the command's object.
                                OutputPortStatus oldStatus = this.CurrentAppearance.OutputPortStatuses[setOutputPortProtocol.PortIndex];
                                OutputPortStatus newStatus = new OutputPortStatus();
                                newStatus.ON = setOutputPortProtocol.Status.ON;
                                newStatus.OnOffPeriod = setOutputPortProtocol.Status.OnOffPeriod;
                                newStatus.OnOffRatio = setOutputPortProtocol.Status.OnOffRatio;
                                if (oldStatus.ON != newStatus.ON || oldStatus.OnOffPeriod != newStatus.OnOffPeriod || oldStatus.OnOffRatio != newStatus.OnOffRatio)
                                {
                                    changed = true;
                                }
                                this.CurrentAppearance.OutputPortStatuses[setOutputPortProtocol.PortIndex] = newStatus;
                                string successfulText = string.Format(CultureInfo.CurrentCulture, Resources.SetOutputPortStatusSuccessfulResultFormat, new object[]
                                {
                                    (OutputPortName)setOutputPortProtocol.PortIndex,
                                    setOutputPortProtocol.Status.ON,
                                    setOutputPortProtocol.Status.OnOffPeriod,
                                    setOutputPortProtocol.Status.OnOffRatio
                                });
                                Logger.Instance.Write(name, successfulText, LogLevel.Information);
                            }
                            // Raised once per executed command, after all its state has been
                            // recorded.
                            if (changed)
                            {
                                this.OnAppearanceChanged(EventArgs.Empty);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Connection failures are not logged here, because the client's
                            // ConnectionError handler already logs them at most once a minute.
                            if (!(ex is CommunicationClientConnectException))
                            {
                                Logger.Instance.Write(name, ex.ToString(), LogLevel.Error);
                            }
                        }
                        // The pause follows every read, failed or not, which spaces reads
                        // InputPortCollectPeriod ms apart.
                        if (collectInputPortProtocol != null)
                        {
                            System.Threading.Thread.Sleep(this._inputPortCollectPeriod);
                        }
                    }
                }
                // The throttle sleeps in 1 ms steps and checks _quit each step, so a stop is not
                // held for the whole throttle. With 0, only the final sleep runs.
                for (int i = 0; i < this.ThrottleSleepMilliseconds; i++)
                {
                    if (this._quit)
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(1);
                }
                // Even an empty queue costs at least one sleep per cycle, which keeps the loop
                // from spinning.
                System.Threading.Thread.Sleep(1);
            }
        }
    }
}
