/*
 * Wraps one relay converter reached over TCP that drives a single RS485 bus, and stores its
 * connection settings. One TCP client is created on first use and shared by broadcast, multicast
 * and unicast traffic; the unicast queue on the bus is started with that same client. Connection
 * errors from the client are logged at most once per minute. The settings and bus collection
 * round-trip through IXmlSerializable, and ReadXml expects elements in exactly the order WriteXml
 * emits them. Disposing releases the shared client.
 */
namespace Ptl.Device
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Net;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    using Communication;
    using Log;
    using Properties;

    /// <summary>将繼电转换器封装成类。</summary>
    [Serializable]
    public class XRelay : XChannelBase, IXmlSerializable
    {
        /// <summary>默认IP地址。值 = "192.168.0.10"。</summary>
        public const string DefaultIPAddress = "192.168.0.10";
        /// <summary>默认TCP端口。值 = 8899。</summary>
        public const int DefaultIPEndPointPort = 8899;

        /// <summary>
        /// Besides being the TCP target, its text form is what ToString returns and what
        /// XRelayCollection uses as the key.
        /// </summary>
        private IPEndPoint ipEndPoint;
        private int connectTimeoutInMilliseconds;
        private int sendTimeoutInMilliseconds;
        private int receiveTimeoutInMilliseconds;
        /// <summary>
        /// Passed unchanged to the client constructor; each of these timing fields is fixed once
        /// the client exists.
        /// </summary>
        private int interframeDelayInMilliseconds;
        /// <summary>
        /// After binary deserialization this field is null, so the client is created again on first
        /// access.
        /// </summary>
        [NonSerialized]
        private Communication.TcpTransparentClient broadcastCommunicationClientObject;
        /// <summary>
        /// Guards only the lazy creation of the shared client.
        /// </summary>
        private object lockObject = new object();

        #region 用于减少通信连接故障日志记录量
        /// <summary>1分钟</summary>
        private readonly TimeSpan loggingDiscPeriod = TimeSpan.FromMinutes(1);
        /// <summary>
        /// Holds the time of the last logged connection error; starting at MinValue makes the first
        /// error always pass the one-minute check.
        /// </summary>
        private DateTime lastReceivedTime = DateTime.MinValue;
        #endregion

        #region 构造函数
        /// <summary>初始化类<see cref="XRelay"/>的新实例。</summary>
        protected XRelay()
        {
        }

        /// <summary>初始化类<see cref="XRelay"/>的新实例。</summary>
        public XRelay(string ip, int port)
            : this(IPAddress.Parse(ip), port)
        {
        }

        /// <summary>初始化类<see cref="XRelay"/>的新实例。</summary>
        public XRelay(IPAddress ipAddress, int port)
            : this(new IPEndPoint(ipAddress, port))
        {
        }

        /// <summary>初始化类<see cref="XRelay"/>的新实例。</summary>
        public XRelay(IPEndPoint ipEndPoint)
            : this
            (
                ipEndPoint,
                1000,
                500,
                500,
                10,
                0
            )
        {
        }

        /// <summary>初始化类<see cref="XRelay"/>的新实例。</summary>
        public XRelay
        (
            IPEndPoint ipEndPoint,
            int connectTimeoutInMilliseconds,
            int sendTimeoutInMilliseconds,
            int receiveTimeoutInMilliseconds,
            int interframeDelayInMilliseconds,
            int throttleSleepMilliseconds
        )
        {
            // Rejected here so that ToString, the client and XML writing can rely on a non-null
            // endpoint.
            if (ipEndPoint == null)
            {
                throw new ArgumentNullException("ipEndPoint");
            }

            this.ipEndPoint = ipEndPoint;
            this.connectTimeoutInMilliseconds = connectTimeoutInMilliseconds;
            this.sendTimeoutInMilliseconds = sendTimeoutInMilliseconds;
            this.receiveTimeoutInMilliseconds = receiveTimeoutInMilliseconds;

            this.interframeDelayInMilliseconds = interframeDelayInMilliseconds;
            // Kept in the base class and later handed to the bus when its unicast queue starts.
            this.ThrottleSleepMilliseconds = throttleSleepMilliseconds;

            // 有且只有1条RS485通讯总线。
            this.Buses = new RS485BusCollection(1);
        }
        #endregion

        #region 属性
        /// <summary>获取或设置TCP服务器监听的中继IP端口号，包含IP地址和TCP端口号。</summary>
        public IPEndPoint IPEndPoint
        {
            get
            {
                return this.ipEndPoint;
            }
            set
            {
                // Changing the endpoint does not affect a client that was already created, and
                // does not re-key this relay in an XRelayCollection that already holds it.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                this.ipEndPoint = value;
            }
        }

        /// <summary>获取以毫秒为单位的连接超时限制。</summary>
        public int ConnectTimeoutInMilliseconds
        {
            get
            {
                return this.connectTimeoutInMilliseconds;
            }
        }

        /// <summary>获取以毫秒为单位的发送超时限制。</summary>
        public int SendTimeoutInMilliseconds
        {
            get
            {
                return this.sendTimeoutInMilliseconds;
            }
        }

        /// <summary>获取以毫秒为单位的接收超时限制。</summary>
        public int ReceiveTimeoutInMilliseconds
        {
            get
            {
                return this.receiveTimeoutInMilliseconds;
            }
        }

        /// <summary>获取以毫秒为单位的报文间延时。</summary>
        public int InterframeDelayInMilliseconds
        {
            get
            {
                return this.interframeDelayInMilliseconds;
            }
        }

        /// <summary>
        /// 获取当前中继的唯一RS485总线对象（有且只有1条总线）。
        /// </summary>
        public RS485Bus Bus
        {
            get
            {
                // Valid because the constructor creates the bus collection with exactly one bus.
                return this.Buses[RS485BusName.Bus1];
            }
        }
        #endregion

        #region Public Method
        /// <summary>
        /// 获取用于广播帧的通信客户端，即全部由TCP通信的中继器（总线控制器）和LH通信的通断控制器（从属设备）。
        /// </summary>
        /// <remarks>总线广播、组播和单播都是使用该广播通信客户端。</remarks>
        private TcpTransparentClient GetBroadcastCommunicationClientObject()
        {
            // Checked again inside the lock so two threads arriving together create only one
            // client.
            if (this.broadcastCommunicationClientObject == null)
            {
                lock (this.lockObject)
                {
                    if (this.broadcastCommunicationClientObject == null)
                    {
                        // The client captures the endpoint and timeouts as they are at this
                        // moment; later changes to this object's settings do not reach it.
                        this.broadcastCommunicationClientObject = new TcpTransparentClient(this.ipEndPoint, this.connectTimeoutInMilliseconds, this.sendTimeoutInMilliseconds, this.receiveTimeoutInMilliseconds, this.interframeDelayInMilliseconds);

                        // 减少通信连接故障日志记录量
                        this.broadcastCommunicationClientObject.ConnectionError +=
                            this.BroadcastCommunicationClientObject_ConnectionError;
                    }
                }
            }

            return this.broadcastCommunicationClientObject;
        }

        /// <summary>处理已建立的Socket连接时发生的错误，减少通信连接故障日志记录量。</summary>
        private void BroadcastCommunicationClientObject_ConnectionError(object sender, ConnectionErrorEventArgs e)
        {
            // 距上次记录超过1分钟才再次记录
            if (DateTime.Now - lastReceivedTime > loggingDiscPeriod)
            {
                // The source name comes from the raising client, so sender must implement
                // ICommunicationClient.
                Logger.Instance.Write(((Communication.ICommunicationClient)sender).Name, e.Exception.ToString(), LogLevel.Error);
                // Example: an error at t is logged, one at t+30 s is dropped, one at t+61 s is
                // logged and restarts the one-minute window.
                lastReceivedTime = DateTime.Now;
            }
        }

        /// <summary>
        /// 获取用于广播帧的通信客户端，即全部由TCP通信的中继器（总线控制器）和LH通信的通断控制器（从属设备）。
        /// </summary>
        /// <remarks>总线广播、组播和单播都是使用该广播通信客户端。</remarks>
        public override ICommunicationClient BroadcastCommunicationClient
        {
            get
            {
                // Reading this property is enough to create the shared client and attach the error
                // handler.
                return this.GetBroadcastCommunicationClientObject();
            }
        }
        #endregion

        #region Unicast Method
        /// <summary>启动发送单播帧的线程。</summary>
        public override void StartUnicastCommandQueue()
        {
            // The bus queue sends through the same client used for broadcasts, creating it here if
            // nothing has asked for it yet.
            this.Bus.StartUnicastCommandQueue
            (
                this.GetBroadcastCommunicationClientObject(),
                this.ThrottleSleepMilliseconds
            );

            // Logged after the queue starts, with this relay's endpoint text as both source and
            // message argument.
            Logger.Instance.Write
            (
                this.ToString(),
                string.Format
                (
                    CultureInfo.CurrentCulture,
                    Resources.XRelayStartFormat,
                    this.ipEndPoint
                ),
                LogLevel.Information
            );
        }

        /// <summary>终结发送单播帧的线程。</summary>
        public override void StopUnicastCommandQueue(bool waitExecuteThreadQuit)
        {
            // Whether this blocks until the sending thread ends is decided by
            // waitExecuteThreadQuit.
            this.Bus.StopUnicastCommandQueue(waitExecuteThreadQuit);

            Logger.Instance.Write
            (
                this.ToString(),
                string.Format
                (
                    CultureInfo.CurrentCulture,
                    Resources.XRelayStopFormat,
                    this.ipEndPoint
                ),
                LogLevel.Information
            );
        }
        #endregion

        #region ToString
        /// <summary>返回表示当前 <see cref="XRelay"/> 的字符串。</summary>
        public override string ToString()
        {
            return this.ipEndPoint.ToString();
        }
        #endregion

        #region IXmlSerializable 成员
        /// <summary>返回序列化文件的<see cref="XmlSchema"/>。</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public XmlSchema GetSchema()
        {
            // Returning null is the usual IXmlSerializable choice when no schema is supplied.
            return null;
        }

        /// <summary>将类序列化成<see cref="XmlWriter"/>。</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Writes a TransparentTcpServer element holding IPEndPoint (address text only) and
            // Port, then one element per timing setting, then Remarks, then the bus collection.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(RS485BusCollection));
            writer.WriteStartElement("TransparentTcpServer");
            writer.WriteStartElement("IPEndPoint");
            writer.WriteValue(this.IPEndPoint.Address.ToString());
            writer.WriteEndElement();
            writer.WriteStartElement("Port");
            writer.WriteValue(this.IPEndPoint.Port);
            writer.WriteEndElement();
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
            writer.WriteStartElement("InterframeDelayInMilliseconds");
            writer.WriteValue(this.InterframeDelayInMilliseconds);
            writer.WriteEndElement();
            writer.WriteStartElement("ThrottleSleepMilliseconds");
            writer.WriteValue(this.ThrottleSleepMilliseconds);
            writer.WriteEndElement();
            // Remarks is always written, left empty when there is no text, so readers see a fixed
            // element sequence.
            writer.WriteStartElement("Remarks");
            if (!string.IsNullOrEmpty(this.Remarks))
            {
                writer.WriteValue(this.Remarks);
            }
            writer.WriteEndElement();
            // The bus collection comes last, directly after Remarks, which is where ReadXml
            // expects it.
            xmlSerializer.Serialize(writer, this.Buses);
        }

        /// <summary>从<see cref="XmlReader"/>中反序列化类。</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(RS485BusCollection));
            // Consumes, in order, this relay's own wrapper element, TransparentTcpServer and
            // IPEndPoint; the element names are not checked, only their positions.
            reader.ReadStartElement();
            reader.ReadStartElement();
            reader.ReadStartElement();
            string ipAddressString = reader.ReadContentAsString();
            reader.ReadEndElement();
            reader.ReadStartElement();
            int port = reader.ReadContentAsInt();
            reader.ReadEndElement();
            reader.ReadEndElement();
            // A malformed address text makes IPAddress.Parse throw, leaving the relay partly read.
            IPAddress ipAddress = IPAddress.Parse(ipAddressString);
            this.IPEndPoint = new IPEndPoint(ipAddress, port);
            reader.ReadStartElement();
            this.connectTimeoutInMilliseconds = reader.ReadContentAsInt();
            reader.ReadEndElement();
            reader.ReadStartElement();
            this.sendTimeoutInMilliseconds = reader.ReadContentAsInt();
            reader.ReadEndElement();
            reader.ReadStartElement();
            this.receiveTimeoutInMilliseconds = reader.ReadContentAsInt();
            reader.ReadEndElement();
            reader.ReadStartElement();
            this.interframeDelayInMilliseconds = reader.ReadContentAsInt();
            reader.ReadEndElement();
            reader.ReadStartElement();
            // Goes through the base-class property, like the constructor, rather than a field.
            this.ThrottleSleepMilliseconds = reader.ReadContentAsInt();
            reader.ReadEndElement();
            // Remarks is treated as optional; when it is an empty element only the element is
            // skipped and Remarks keeps its previous value.
            if (reader.Name == "Remarks")
            {
                if (reader.IsEmptyElement)
                {
                    reader.Read();
                }
                else
                {
                    reader.ReadStartElement();
                    this.Remarks = reader.ReadContentAsString();
                    reader.ReadEndElement();
                }
            }

            // Replaces the bus collection built by any constructor with the one read from XML.
            this.Buses = (RS485BusCollection)xmlSerializer.Deserialize(reader);
            // Closes the wrapper element opened by the first ReadStartElement.
            reader.ReadEndElement();
        }
        #endregion

        #region Dispose
        /// <summary>释放由 XRelay 占用的资源。</summary>
        protected override void Dispose(bool disposing)
        {
            // The base class is disposed first, then this class's own references.
            base.Dispose(disposing);

            if (disposing)
            {
                // 托管资源
                this.ipEndPoint = null;
                this.lockObject = null;
            }

            //非托管资源
            if (this.broadcastCommunicationClientObject != null)
            {
                // Runs on both the Dispose and finalizer paths, so the shared client is released
                // even when Dispose was never called.
                this.broadcastCommunicationClientObject.Dispose();
                this.broadcastCommunicationClientObject = null;
            }
        }

        /// <summary>确保系统回收 XRelay 占用的资源。</summary>
        ~XRelay()
        {
            // Passes false, so only the client is released and the managed references are left
            // alone.
            this.Dispose(false);
        }
        #endregion
    }
}
