/*
 * Sends Modbus TCP requests from protocol objects to an XGate gateway over one TCP socket per
 * client, and returns the reply payload after checking it against the request. Before sending,
 * DoExecute maps the device address through the bus mapper and wraps the protocol bytes in a
 * Modbus TCP header. It can add an interceptor prefix and suffix, then connects on demand through
 * Connection, sends, and reads back the header, body and any interceptor extras. A static per-IP
 * event makes clients that share a host open their sockets one at a time. Each exchange holds a
 * per-instance lock, and after a failure the client drops the socket and reconnects before
 * rethrowing.
 */
namespace Ptl.Device.Communication
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using Log;
    using Properties;

    /// <summary>
    /// Modbus客户端（仅限于Modbus TCP协议）。
    /// </summary>
    [DebuggerDisplay("{Name}")]
    public class ModbusClient : CommunicationClientBase
    {
        /// <summary>
        /// One AutoResetEvent per host IP string, shared by all instances, so that clients talking
        /// to the same gateway open their sockets one after another. Each event starts signaled, so
        /// the first waiter passes at once.
        /// </summary>
        private static readonly Dictionary<string, AutoResetEvent> HostEventsDictionary = new Dictionary<string, AutoResetEvent>();
        /// <summary>
        /// Guards HostEventsDictionary, both when the constructor adds an entry and when Connection
        /// looks one up.
        /// </summary>
        private static readonly object participantsLock = new object();

        /// <summary>
        /// Set to null by Dispose(true), so after disposal Name and connection attempts no longer
        /// have an endpoint.
        /// </summary>
        private IPEndPoint ipEndPoint;              // IP端点
        private readonly byte busIndex;                    // 从设备总线
        private readonly int connectTimeout;               // 连接超时等待时间（单位毫秒）
        private readonly int sendTimeout;                  // 发送超时等待时间（单位毫秒）
        private readonly int receiveTimeout;               // 接收超时等待时间（单位毫秒）
        /// <summary>
        /// Delegate that combines busIndex and a protocol's device address into the unit id byte
        /// actually written to the frame.
        /// </summary>
        private MapRS485Address mapAddress;                // RS485总线地址映射
        /// <summary>
        /// Null means not connected. Connection creates it lazily and Close sets it back to null.
        /// </summary>
        private Socket socket;  // Socket对象
        /// <summary>
        /// Source of the two-byte transaction id stamped on each request and compared with the
        /// reply header. It can be replaced through SetTransactionIdGenerator.
        /// </summary>
        private Counters.WrappingCounter transactionIdCreator;   // Modbus事务号生成器
        /// <summary>
        /// Held for a whole exchange in DoExecute and for the whole retry loop in RebootReconnect,
        /// so a send and its matching reads never interleave with another thread's.
        /// </summary>
        private object dataExchangerLock = new object();    // 数据交换锁定对象
        /// <summary>
        /// Zero means the one-time reconnect for a failed AckProtocol read has not been done yet.
        /// DoExecute sets it to 1 after doing it, and ResetCollectAdressTime sets it back to 0.
        /// </summary>
        private int collectOriginalTime = 0;
        /// <summary>
        /// When true, the reconnect paths in DoExecute wait 5000 ms instead of 100 ms before
        /// reconnecting.
        /// </summary>
        private bool keepHeartBeat = false;

        /// <summary>
        /// 初始化 Ptl.Device.Communication.ModbusClient 类的新实例。该实例使用默认的毫秒数进行连接、发送、接收数据的时间限制；使用默认的RS485地址映射器。
        /// </summary>
        /// <param name="ipEndPoint">Modbus TCP设备端点。</param>
        public ModbusClient(IPEndPoint ipEndPoint)
            : this(ipEndPoint, 0x00)
        {
        }

        /// <summary>
        /// 初始化 Ptl.Device.Communication.ModbusClient 类的新实例。该实例使用指定的连接端点和从设备总线，默认使用的毫秒数进行连接、发送、接收数据的时间限制；使用默认的RS485地址映射器。
        /// </summary>
        /// <param name="ipEndPoint">Modbus TCP设备端点。</param>
        /// <param name="busIndex">从设备总线。</param>
        public ModbusClient(IPEndPoint ipEndPoint, byte busIndex)
            : this(ipEndPoint, busIndex, 1000, 500, 500)
        {
        }

        /// <summary>
        /// 初始化 Ptl.Device.Communication.ModbusClient 类的新实例。该实例使用指定的连接端点、从设备总线和连接、发送、接收数据的时间限制；使用默认的RS485地址映射器。
        /// </summary>
        /// <param name="ipEndPoint">Modbus TCP设备端点。</param>
        /// <param name="busIndex">从设备总线。</param>
        /// <param name="connectTimeoutInMilliseconds">连接超时。</param>
        /// <param name="sendTimeoutInMilliseconds">发送时间限时。</param>
        /// <param name="receiveTimeoutInMilliseconds">接收时间限时。</param>
        public ModbusClient(IPEndPoint ipEndPoint, byte busIndex, int connectTimeoutInMilliseconds, int sendTimeoutInMilliseconds, int receiveTimeoutInMilliseconds)
            : this(ipEndPoint, busIndex, connectTimeoutInMilliseconds, sendTimeoutInMilliseconds, receiveTimeoutInMilliseconds, AddressMapping.RS485MapperFactory.GetAddressMapping(DefaultRS485AddressMapper.Original))
        {
        }

        /// <summary>
        /// 初始化 Ptl.Device.Communication.ModbusClient 类的新实例。
        /// </summary>
        /// <param name="ipEndPoint">ModbusTCP设备端点。</param>
        /// <param name="busIndex">从设备总线。</param>
        /// <param name="connectTimeoutInMilliseconds">连接超时。</param>
        /// <param name="sendTimeoutInMilliseconds">发送时间限时。</param>
        /// <param name="receiveTimeoutInMilliseconds">接收时间限时。</param>
        /// <param name="mapAddress">RS485地址映射器。</param>
        public ModbusClient(IPEndPoint ipEndPoint, byte busIndex, int connectTimeoutInMilliseconds, int sendTimeoutInMilliseconds, int receiveTimeoutInMilliseconds, MapRS485Address mapAddress)
        {
            // Both null checks run before the shared dictionary is touched, so a rejected argument
            // leaves no host entry behind.
            if (ipEndPoint == null)
            {
                throw new ArgumentNullException("ipEndPoint");
            }

            if (mapAddress == null)
            {
                throw new ArgumentNullException("mapAddress");
            }

            // Only the IP address is used as the key, so two endpoints that differ only by port
            // share one event and never connect at the same time.
            lock (participantsLock)
            {
                string host = ipEndPoint.Address.ToString();
                if (!HostEventsDictionary.ContainsKey(host))
                {
                    HostEventsDictionary.Add(host, new AutoResetEvent(true));
                }
            }

            this.ipEndPoint = ipEndPoint;
            this.busIndex = busIndex;
            this.connectTimeout = connectTimeoutInMilliseconds;
            this.sendTimeout = sendTimeoutInMilliseconds;
            this.receiveTimeout = receiveTimeoutInMilliseconds;
            this.mapAddress = mapAddress;
            this.transactionIdCreator = new Counters.WrappingCounter();
        }

        /// <summary>
        /// 获取客户端名称。
        /// </summary>
        public override string Name
        {
            get
            {
                // The standard Modbus TCP port is left out of the name.
                if (this.ipEndPoint.Port == XGate.DefaultIPEndPointPort)
                {
                    // On the default port only the address and the bus name are shown. Any other
                    // port includes the full endpoint, address:port.
                    return string.Format(CultureInfo.InvariantCulture, "[{0},{1}]", this.ipEndPoint.Address, (RS485BusName)this.busIndex);
                }
                return string.Format(CultureInfo.InvariantCulture, "[{0},{1}]", this.ipEndPoint, (RS485BusName)this.busIndex);
            }
        }

        /// <summary>
        /// 获取IP端点。
        /// </summary>
        public IPEndPoint IPEndPoint
        {
            get
            {
                return this.ipEndPoint;
            }
        }

        /// <summary>
        /// 获取从设备总线。
        /// </summary>
        public byte BusIndex
        {
            get
            {
                return this.busIndex;
            }
        }

        /// <summary>
        /// 获取连接超时时间，单位为毫秒
        /// </summary>
        public int ConnectTimeout { get { return connectTimeout; } }

        /// <summary>
        /// 获取发送超时时间，单位为毫秒。
        /// </summary>
        public int SendTimeout { get { return sendTimeout; } }

        /// <summary>
        /// 获取接收超时时间，单为为毫秒。
        /// </summary>
        public int ReceiveTimeout { get { return receiveTimeout; } }

        /// <summary>
        /// 获取RS485总线地址映射器
        /// </summary>
        public MapRS485Address MapAddress { get { return mapAddress; } }

        /// <summary>
        /// 获取Modbus协议事务号生成器。
        /// </summary>
        /// <returns>事务号生成器。</returns>
        internal Counters.WrappingCounter GetTransactionIdGenerator()
        {
            return this.transactionIdCreator;
        }

        /// <summary>
        /// 设置Modbus协议事务号生成器。
        /// </summary>
        /// <param name="value">事务号生成器。</param>
        internal void SetTransactionIdGenerator(Counters.WrappingCounter value)
        {
            // A null generator is refused, because DoExecute calls Next on it for every request.
            if (value != null)
            {
                this.transactionIdCreator = value;
            }
            else
            {
                throw new ArgumentNullException("value");
            }
        }

        /// <summary>
        /// 连接保持
        /// </summary>
        private void Connection()
        {
            // The start time lets the failure path pad the call out to connectTimeout.
            DateTime connectStart = System.DateTime.Now;

            try
            {
                // An existing socket is reused as is. Only a missing socket goes through the host
                // event and a new connect.
                if (this.socket == null)
                {
                    string host = this.ipEndPoint.Address.ToString();
                    AutoResetEvent hostEvent;
                    lock (participantsLock)
                    {
                        hostEvent = HostEventsDictionary[host];
                    }
                    // Blocks while another client of the same host is connecting. The finally
                    // below sets the event again whether the connect succeeds or throws.
                    hostEvent.WaitOne();

                    try
                    {
                        int keepAliveOn = 1;
                        int keepAliveTime = 5000;               // 默认5秒没有数据传输，发送一个数据包
                        int keepAliveInterval = 5000;           // 如果连不上，5秒后再连一次
                        // Windows keep-alive settings are three 32-bit little-endian values:
                        // on/off, idle time before the first probe, and the interval between
                        // probes. 3 × 4 = 12 bytes.
                        byte[] inValue = new byte[3 * 4];       // 是4的倍数
                        BitConverter.GetBytes(keepAliveOn).CopyTo(inValue, 0);
                        BitConverter.GetBytes(keepAliveTime).CopyTo(inValue, 4);
                        BitConverter.GetBytes(keepAliveInterval).CopyTo(inValue, 8);

                        this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        this.socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, 0);
                        // These timeouts make blocking Send and Receive throw SocketException
                        // instead of waiting indefinitely. GetDataFromNetwork depends on this to
                        // give up on a silent device.
                        this.socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, this.sendTimeout);
                        this.socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, this.receiveTimeout);
                        this.socket.IOControl(IOControlCode.KeepAliveValues, inValue, null);

                        // The asynchronous connect lets the wait be capped at connectTimeout. A
                        // plain Connect would follow the system's own timeout.
                        IAsyncResult connectAsyncResult = this.socket.BeginConnect(this.ipEndPoint, null, null);
                        if (connectAsyncResult.AsyncWaitHandle.WaitOne(this.connectTimeout, false))
                        {
                            this.socket.EndConnect(connectAsyncResult);

                            // This short pause runs before the finally sets the host event, so
                            // other clients of the same host also wait through it.
                            Thread.Sleep(20);
                        }
                        else
                        {
                            // 10060 is the Windows Sockets "connection timed out" code, so a slow
                            // connect looks like an ordinary socket timeout to the catch below.
                            throw new SocketException(10060);
                        }
                    }
                    finally
                    {
                        hostEvent.Set();
                    }
                }

                // Reads and discards any bytes already waiting, such as a late reply to an earlier
                // timed-out request. Otherwise they would be taken as the next response header and
                // the transaction id check would fail.
                while (this.socket.Available > 0)
                {
                    this.GetDataFromNetwork(this.socket.Available);
                }
                this.Connected = true;
            }
            catch (Exception ex)
            {
                // Any failure, including one from draining, throws the socket away so the next
                // call starts a fresh connect.
                this.Close();
                this.Connected = false;
                this.OnConnectionError(new ConnectionErrorEventArgs(ex));              // 仅记录到日志

                //计算自从请求连接开始已经运行了多长时间
                int elapsedMilliseconds = (int)(System.DateTime.Now - connectStart).TotalMilliseconds;
                //停止线程，确保这个方法在connectTimeout时内返回
                if (elapsedMilliseconds < this.connectTimeout)
                {
                    Thread.Sleep(this.connectTimeout - elapsedMilliseconds);
                }
                // Callers catch this wrapper type. The original error stays available as
                // InnerException.
                throw new CommunicationClientConnectException(ex.Message, ex);
            }
        }

        /// <summary>
        /// 关闭客户端连接。主要用途是当发生错误时，用于丢弃当前连接，为下次连接设置条件。
        /// </summary>
        internal void Close()
        {
            // Each step logs its own exception and carries on, so the socket field is cleared even
            // if Shutdown or Close throws.
            if (this.socket != null)
            {
                try
                {
                    // Shutdown is only tried on a connected socket. Close is tried in every case.
                    if (this.socket.Connected)
                    {
                        this.socket.Shutdown(SocketShutdown.Both);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.Write(this.Name, ex.ToString(), LogLevel.Error);
                }

                try
                {
                    this.socket.Close();
                }
                catch (Exception ex)
                {
                    Logger.Instance.Write(this.Name, ex.ToString(), LogLevel.Error);
                }

                this.socket = null;
            }
        }

        /// <summary>
        /// 请求网络接收数据。
        /// </summary>
        /// <param name="count">数据尺寸。</param>
        /// <returns>所接收的数据。</returns>
        private byte[] GetDataFromNetwork(int count)
        {
            // Loops until exactly count bytes have arrived, because one Receive may return fewer.
            // Example, count 6: a first receive of 4 fills offsets 0–3, count drops to 2, and the
            // next receive writes at offset 6 − 2 = 4.
            byte[] result = new byte[count];
            while (count > 0)
            {
                this.socket.Blocking = true;
                int received = this.socket.Receive(result, result.Length - count, count, SocketFlags.None);
                // Zero bytes from a blocking Receive means the peer closed the stream. It is
                // raised as a SocketException so callers handle it like any other network failure.
                if (received == 0)
                {
                    throw new SocketException(10058);
                }
                else
                {
                    count -= received;
                }
            }
            return result;
        }

        /// <summary>
        /// 执行指定的协议。
        /// </summary>
        /// <param name="protocol">要执行的协议。</param>
        public void Execute(Ptl.Device.Communication.Protocol.XGateProtocols.IXGateProtocol protocol)
        {
            if (protocol == null)
            {
                throw new ArgumentNullException("protocol");
            }

            // Gateway-level protocols are sent to the special XGate address, which still goes
            // through the bus mapper inside DoExecute.
            DoExecute(SpecialAddress.XGateProtocolAddress, protocol, true);
        }

        /// <summary>
        /// 执行指定的协议。
        /// </summary>
        /// <param name="protocol">要执行的协议。</param>
        /// <returns>协议的结果。</returns>
        public TResult Execute<TResult>(Communication.Protocol.XGateProtocols.IXGateProtocol<TResult> protocol)
        {
            if (protocol == null)
            {
                throw new ArgumentNullException("protocol");
            }

            // receiveData can be null, for example when the reply body is empty or comes from
            // another unit id. FromReceivedData then receives null.
            byte[] receiveData = DoExecute(SpecialAddress.XGateProtocolAddress, protocol, true);
            return protocol.FromReceivedData(receiveData);
        }

        /// <summary>
        /// 重启后重新连接：丢弃当前连接，再连接直到XGate重启完毕（最多10次，每次最长为连接超时时间）。
        /// </summary>
        public void RebootReconnect()
        {
            // Holding the exchange lock keeps normal requests from using the socket while the
            // gateway restarts.
            lock (this.dataExchangerLock)
            {
                this.Close();
                // Tries up to 10 times. Because a failed Connection sleeps until connectTimeout
                // has passed, the loop lasts at least about 10 × connectTimeout before the tenth
                // failure is rethrown. Exceptions of any other type leave at once.
                for (int i = 1; ; i++)
                {
                    try
                    {
                        this.Connection();
                        return;
                    }
                    catch (CommunicationClientConnectException)
                    {
                        if (i == 10)
                        {
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 重置网关采集地址时间
        /// </summary>
        public void ResetCollectAdressTime()
        {
            // Re-arms the one-time reconnect that DoExecute performs after a failed AckProtocol
            // exchange.
            this.collectOriginalTime = 0;
        }

        /// <summary>
        /// 执行协议实际工作的方法。
        /// </summary>
        /// <param name="address">协议的设备地址。</param>
        /// <param name="protocol">要执行的协议。</param>
        /// <param name="hasResponse">是否反馈响应数据。</param>
        /// <returns>如果需要响应数据，则有效。若数据已经经过校验则返回有效数据，否则返回未校验的数据。</returns>
        protected override byte[] DoExecute(byte address, Communication.Protocol.IProtocol protocol, bool hasResponse)
        {
            lock (this.dataExchangerLock)
            {
                // These two flags tell the catch block how far the exchange got. sendBeyond
                // becomes true after Send returns, and readBeyond becomes true only on a
                // transaction id mismatch.
                bool sendBeyond = false;
                bool readBeyond = false;

                if (protocol == null)
                {
                    throw new ArgumentNullException("protocol");
                }

                byte[] result = null;

                // The mapped address goes into the frame and is what the reply's unit id byte is
                // compared with. The unmapped address is used in log text.
                byte sendAddress = this.mapAddress(this.busIndex, address);
                ushort transactionId = this.transactionIdCreator.Next();
                byte[] requestData = protocol.ToSendData();
                requestData = GetTcpFrame(transactionId, sendAddress, requestData);

                // The unwrapped frame length is what the interceptor uses to compute the response
                // prefix and suffix lengths.
                byte[] originalData = requestData;
                ProtocolInterceptorRequestWrapDatas requestWrapDatas = null;
                if (this.ProtocolInterceptor != null)
                {
                    requestWrapDatas = this.ProtocolInterceptor.PrepareRequestWrapDatas(requestData.Length);
                    // Pre-sizes the list to prefix + frame + suffix. Either extra may be null and
                    // then counts as zero.
                    List<byte> datas = new List<byte>((requestWrapDatas.Prefix == null ? 0 : requestWrapDatas.Prefix.Length) + requestData.Length + (requestWrapDatas.Suffix == null ? 0 : requestWrapDatas.Suffix.Length));
                    if (requestWrapDatas.Prefix != null)
                    {
                        datas.AddRange(requestWrapDatas.Prefix);
                    }
                    datas.AddRange(requestData);
                    if (requestWrapDatas.Suffix != null)
                    {
                        datas.AddRange(requestWrapDatas.Suffix);
                    }
                    requestData = datas.ToArray();
                }

                // logger 类型
                bool isTextFileLogger = Log.Logger.Instance.GetType() == typeof(Log.DefaultTextFileLogger);
                Log.DefaultTextFileLogger defaultLogger = Logger.Instance as Log.DefaultTextFileLogger;

                // 日志 Tag
                string logSource = this.Name + "->" + address.ToString();

                // Connects or reuses the socket outside the try. A connection failure here
                // propagates as CommunicationClientConnectException without any of the recovery
                // below.
                Connection();

                byte[] receiveHead = new byte[6];
                try
                {
                    this.socket.Send(requestData);

                    sendBeyond = true;
                    if (isTextFileLogger)
                    {
                        defaultLogger.Write(logSource, string.Format(CultureInfo.CurrentCulture, Resources.SentDataFormat, address, BitConverter.ToString(requestData)));
                    }

                    // Requests without a response return after Send with a null result.
                    if (hasResponse)
                    {
                        // 响应包前置
                        byte[] prefixData = null;
                        if (ProtocolInterceptor != null)
                        {
                            // Any interceptor prefix arrives before the Modbus header, so it must
                            // be consumed first or the header read would be misaligned.
                            int prefixLength = ProtocolInterceptor.GetResponsePrefixLength(originalData.Length, requestWrapDatas);
                            if (prefixLength > 0)
                            {
                                prefixData = GetDataFromNetwork(prefixLength);

                                this.OnInterceptorPrefixReceived(new ProtocolInterceptorResponseAdditionalDataEventArgs(requestWrapDatas, prefixData));
                            }
                        }

                        // The six header bytes are transaction id, protocol id and a big-endian
                        // length. The length counts the unit id byte plus the PDU, so it is
                        // exactly the number of bytes still to read.
                        receiveHead = GetDataFromNetwork(6);
                        // Big-endian decode. For example, bytes 0x01 0x2C give 256 + 44 = 300.
                        ushort returnTransactionId = (ushort)(receiveHead[0] * 256 + receiveHead[1]);
                        int dataLength = receiveHead[4] * 256 + receiveHead[5];
                        if (returnTransactionId != transactionId)
                        {
                            if (isTextFileLogger)
                            {
                                defaultLogger.Write(logSource, string.Format(CultureInfo.CurrentCulture, Resources.ReceivedDataFormat, address, BitConverter.ToString(receiveHead)));
                            }

                            Logger.Instance.Write(logSource, string.Format(CultureInfo.CurrentCulture, Resources.ModbusTransactionIdNotTheSameFormat, returnTransactionId, transactionId), LogLevel.Warning);

                            readBeyond = true;
                            // This exception is caught by the catch below. With readBeyond set, it
                            // takes the reconnect branch for a mismatched reply.
                            throw new Exception("Read Failed!");
                        }
                        else if (dataLength == 0)
                        {
                            if (isTextFileLogger)
                            {
                                defaultLogger.Write(logSource, string.Format(CultureInfo.CurrentCulture, Resources.ReceivedDataFormat, address, BitConverter.ToString(receiveHead)));
                            }
                            Logger.Instance.Write(logSource, Resources.ModbusCommandBodyIsEmpty, LogLevel.Warning);
                        }
                        else
                        {
                            byte[] response = GetDataFromNetwork(dataLength);
                            byte[] suffixData = null;
                            if (ProtocolInterceptor != null)
                            {
                                int suffixLength = ProtocolInterceptor.GetResponseSuffixLength(originalData.Length, requestWrapDatas);
                                if (suffixLength > 0)
                                {
                                    // The suffix is read after the body so the stream ends exactly
                                    // at the end of this reply.
                                    suffixData = GetDataFromNetwork(suffixLength);

                                    this.OnInterceptorSuffixReceived(new ProtocolInterceptorResponseAdditionalDataEventArgs(requestWrapDatas, suffixData));
                                }
                            }

                            // logger 写入数据
                            List<byte> receivedData = new List<byte>((prefixData == null ? 0 : prefixData.Length) + receiveHead.Length + response.Length + (suffixData == null ? 0 : suffixData.Length));
                            // The log line shows the bytes as received, in order: prefix, header,
                            // body, suffix.
                            if (prefixData != null)
                                receivedData.AddRange(prefixData);
                            receivedData.AddRange(receiveHead);
                            receivedData.AddRange(response);
                            if (suffixData != null)
                                receivedData.AddRange(suffixData);
                            if (isTextFileLogger)
                            {
                                defaultLogger.Write(logSource, string.Format(CultureInfo.CurrentCulture, Resources.ReceivedDataFormat, address, BitConverter.ToString(receivedData.ToArray())));
                            }

                            // response[0] is the unit id. A different id is logged and leaves
                            // result null, without throwing.
                            byte responseDeviceAddress = response[0];
                            if (responseDeviceAddress != sendAddress)
                            {
                                Logger.Instance.Write(logSource, string.Format(CultureInfo.CurrentCulture, Resources.DeviceAddressNotTheSameFormat, responseDeviceAddress, address), LogLevel.Warning);
                            }
                            else
                            {
                                // Strips the unit id. Example: header length 6 gives a 6-byte
                                // response and a 5-byte PDU returned to the protocol.
                                result = new byte[response.Length - 1];
                                Array.Copy(response, 1, result, 0, result.Length);
                            }
                        }
                    }

                }
                catch (Exception)
                {
                    string exceptionLogSource = this.Name + "->Exception";

                    // Send did not complete, so the connection is assumed broken. The socket is
                    // dropped and rebuilt after 100 ms.
                    if (!sendBeyond)
                    {
                        if (defaultLogger != null)
                        {
                            defaultLogger.Write(exceptionLogSource, string.Format("{0}  发送->{1}", "发送和读取数据", BitConverter.ToString(requestData)), LogLevel.Error);
                        }
                        this.Close();
                        Thread.Sleep(100);
                        this.Connection();
                    }
                    else if (readBeyond)
                    {
                        if (defaultLogger != null)
                        {
                            defaultLogger.Write(exceptionLogSource, string.Format("{0}  发送->{1}  读取头->{2}", "发送和读取数据", BitConverter.ToString(requestData), BitConverter.ToString(receiveHead)), LogLevel.Error);
                        }
                        this.Close();
                        if (this.keepHeartBeat)
                            Thread.Sleep(5000);
                        else
                            Thread.Sleep(100);
                        this.Connection();
                    }
                    else
                    {
                        // 非应答协议时，重新下发网关串口设置
                        if (!(protocol is AckProtocols.AckProtocol))
                        {
                            byte[] originalRequestData = requestData;
                            try
                            {
                                // The settings request goes to the special XGate address as is,
                                // without the bus mapper, and uses a new transaction id.
                                address = SpecialAddress.XGateProtocolAddress;
                                protocol = new XGateSerialPortProtocols.SerialPortSettingsProtocol();
                                transactionId = this.transactionIdCreator.Next();
                                requestData = protocol.ToSendData();
                                requestData = GetTcpFrame(transactionId, address, requestData);
                                this.socket.Send(requestData);

                                receiveHead = GetDataFromNetwork(6);
                                ushort returnTransactionId = (ushort)(receiveHead[0] * 256 + receiveHead[1]);
                                if (transactionId != returnTransactionId)
                                {
                                    if (defaultLogger != null)
                                    {
                                        defaultLogger.Write(exceptionLogSource, string.Format("{0}  发送->{1}  读取头->{2}", "发送和读取数据", BitConverter.ToString(requestData), BitConverter.ToString(receiveHead)), LogLevel.Error);
                                    }

                                    // 重新建立连接
                                    this.Close();
                                    Thread.Sleep(100);
                                    this.Connection();
                                }
                                else
                                {
                                    int dataLength = receiveHead[4] * 256 + receiveHead[5];
                                    // The body of the settings reply is read and discarded so that
                                    // no bytes are left on the socket for the next request.
                                    GetDataFromNetwork(dataLength);
                                    if (defaultLogger != null)
                                    {
                                        defaultLogger.Write(exceptionLogSource, string.Format("{0}  发送->{1}", "串口设置已重置", BitConverter.ToString(originalRequestData)), LogLevel.Error);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                if (defaultLogger != null)
                                {
                                    defaultLogger.Write(exceptionLogSource, string.Format("{0}  发送->{1}", "串口设置重置失败", BitConverter.ToString(requestData)), LogLevel.Error);
                                }

                                // 重新建立连接
                                this.Close();
                                if (this.keepHeartBeat)
                                    Thread.Sleep(5000);
                                else
                                    Thread.Sleep(100);
                                this.Connection();
                            }
                        }
                        // 网关采集地址没有重置过，则重新建立连接
                        else if (this.collectOriginalTime == 0)
                        {
                            // 重新建立连接
                            this.Close();
                            Thread.Sleep(100);
                            this.Connection();

                            this.collectOriginalTime = 1;               // 完成了
                        }
                    }
                    
                    // After recovery the caught exception is rethrown to the caller. If a
                    // reconnect inside the catch throws, that exception is raised instead.
                    throw;
                }


                return result;
            }
        }

        /// <summary>
        /// 获取Modbus TCP协议的TCP帧数据。
        /// </summary>
        /// <param name="transactionId">事务号。</param>
        /// <param name="address">设备地址。</param>
        /// <param name="protocolData">协议数据。</param>
        /// <returns>协议对应的TCP帧数据。</returns>
        private static byte[] GetTcpFrame(ushort transactionId, byte address, byte[] protocolData)
        {
            if (protocolData == null)
            {
                protocolData = new byte[0];
            }

            // Frame length is 6 header bytes + 1 unit id + PDU. Example: a 5-byte PDU gives a
            // 12-byte frame with length field 6.
            int tcpFrameLength = 7 + protocolData.Length;
            int modbusDataLength = protocolData.Length + 1;

            byte[] tcpFrame = new byte[tcpFrameLength];

            // TCP头部
            tcpFrame[0] = (byte)(transactionId / 0x100);
            tcpFrame[1] = (byte)(transactionId % 0x100);
            // Bytes 2–3 are the protocol identifier, zero for Modbus.
            tcpFrame[2] = 0x00;
            tcpFrame[3] = 0x00;
            // The length field is written big-endian, high byte first. Example: 300 gives 0x01 and
            // 0x2C.
            tcpFrame[4] = (byte)(modbusDataLength / 0x100);
            tcpFrame[5] = (byte)(modbusDataLength % 0x100);

            // TCP数据
            tcpFrame[6] = address;
            Array.Copy(protocolData, 0, tcpFrame, 7, protocolData.Length);

            return tcpFrame;
        }


        #region Implement of IDisposable

        /// <summary>
        /// 释放当前对象占用的所有资源。
        /// </summary>
        /// <param name="disposing">true表示同时释放托管资源和非托管资源；false表示仅释放非托管资源。</param>
        protected override void Dispose(bool disposing)
        {
            // Close runs for both explicit disposal and finalization. Only the explicit path
            // clears the managed references below.
            base.Dispose(disposing);

            // 清理资源
            this.Close();

            if (disposing)
            {
                //dispose managed resources
                this.ipEndPoint = null;
                this.mapAddress = null;
                this.transactionIdCreator = null;
            }
        }

        /// <summary>
        /// 析构函数。
        /// </summary>
        ~ModbusClient()
        {
            this.Dispose(false);
        }

        #endregion     
        #region 网关心跳协议闪灯问题

        /// <summary>
        /// Setting this lengthens the delay before reconnects in DoExecute's failure handling from
        /// 100 ms to 5000 ms.
        /// </summary>
        public void SetHeartBeatTrue()
        {
            keepHeartBeat = true;
        }

        /// <summary>
        /// Brings the reconnect delay back to 100 ms.
        /// </summary>
        public void SetHeartBeatFalse()
        {
            keepHeartBeat = false;
        }


        #endregion
    }
}
