/*
 * Describes one serial-port converter channel that owns a single RS485 bus, and saves or loads its
 * port settings and bus collection as XML. The serial client is created lazily on first use from
 * the stored settings. That one client serves both broadcasting and the bus's unicast command
 * queue. Connection errors from the client are logged at most once a minute. WriteXml and ReadXml
 * must keep the same element order, because reading is strictly positional apart from the optional
 * Remarks element.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Ptl.Device.Communication;
using Ptl.Device.Log;
using Ptl.Device.Properties;

namespace Ptl.Device
{
    [Serializable]
    public class XConverter : XChannelBase, IXmlSerializable
    {
        /// <summary>
        /// Port name offered as a default to callers; no constructor here uses it.
        /// </summary>
        public const string DefaultPortName = "COM1";

        private string m_PortName;
        private int m_BaudRate;
        private Parity m_Parity;
        private int m_DataBits;
        private StopBits m_StopBits;
        private int m_WriteTimeoutInMilliseconds;

        private int m_ReadTimeoutInMilliseconds;

        private int m_InterframeDelayInMilliseconds;

        /// <summary>
        /// Not serialized; it is rebuilt from the settings the first time CommunicationClient is
        /// read.
        /// </summary>
        [NonSerialized]
        private SerialPortClient m_BroadcastCommunicationClient;
        /// <summary>
        /// Lock object guarding the lazy creation of the serial client.
        /// </summary>
        private object m_SyncRootCommunicationClient = new object();
        /// <summary>
        /// Minimum gap between two logged connection errors, so a failing port does not flood the
        /// log.
        /// </summary>
        private readonly TimeSpan CommunicationExceptionLogInterval = TimeSpan.FromMinutes(1);
        /// <summary>
        /// Starts at DateTime.MinValue so the first error is always logged.
        /// </summary>
        private DateTime m_LastCommunicationExceptionLogged = DateTime.MinValue;

        /// <summary>
        /// Loads a converter from a file written by SerializeTo; the file is only opened for
        /// reading and is closed even if deserialization throws.
        /// </summary>
        public static XConverter DeserializeFrom(string xmlFilePath)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(XConverter));
            using (FileStream fileStream = new FileStream(xmlFilePath, FileMode.Open, FileAccess.Read))
            {
                return (XConverter)xmlSerializer.Deserialize(fileStream);
            }
        }

#pragma warning disable 693

        /// <summary>
        /// Parameterless constructor used by XmlSerializer, which then fills every field through
        /// ReadXml.
        /// </summary>
        protected XConverter()
        {
        }

#pragma warning restore 693

        /// <summary>
        /// Uses the defaults 38400 baud, even parity, 8 data bits, one stop bit, 500 ms write and
        /// read timeouts, a 10 ms interframe delay and a 25 ms throttle sleep.
        /// </summary>
        public XConverter(string portName)
            : this(portName, 38400, Parity.Even, 8, StopBits.One, 500, 500, 10, 25)
        {
        }

        /// <summary>
        /// Rejects a null or empty port name with ArgumentNullException. The other values are
        /// stored without range checks. It creates a bus collection sized for one bus, which the
        /// Bus property reads.
        /// </summary>
        public XConverter(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits, int writeTimeoutInMilliseconds, int readTimeoutInMilliseconds, int interframeDelayInMilliseconds, int throttleSleepMilliseconds)
        {
            if (string.IsNullOrEmpty(portName))
            {
                throw new ArgumentNullException("portName");
            }

            this.m_PortName = portName;
            this.m_BaudRate = baudRate;
            this.m_Parity = parity;
            this.m_DataBits = dataBits;
            this.m_StopBits = stopBits;
            this.m_WriteTimeoutInMilliseconds = writeTimeoutInMilliseconds;
            this.m_ReadTimeoutInMilliseconds = readTimeoutInMilliseconds;
            this.m_InterframeDelayInMilliseconds = interframeDelayInMilliseconds;
            this.ThrottleSleepMilliseconds = throttleSleepMilliseconds;

            Buses = new RS485BusCollection(1);
        }

        public string PortName
        {
            get { return this.m_PortName; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("value");
                }

                this.m_PortName = value;
            }
        }

        /// <summary>
        /// Read-only, like the other line settings below; they change only through the constructor
        /// or ReadXml.
        /// </summary>
        public int BaudRate
        {
            get { return this.m_BaudRate; }
        }

        public Parity Parity
        {
            get { return this.m_Parity; }
        }

        public int DataBits
        {
            get { return this.m_DataBits; }
        }

        public StopBits StopBits
        {
            get { return this.m_StopBits; }
        }

        public int WriteTimeoutInMilliseconds
        {
            get { return this.m_WriteTimeoutInMilliseconds; }
        }

        public int ReadTimeoutInMilliseconds
        {
            get { return this.m_ReadTimeoutInMilliseconds; }
        }

        public int InterframeDelayInMilliseconds
        {
            get { return this.m_InterframeDelayInMilliseconds; }
        }

        public RS485Bus Bus
        {
            get
            {
                return Buses[RS485BusName.Bus1];
            }
        }

        /// <summary>
        /// Double-checked locking: the outer null test avoids taking the lock once the client
        /// exists, and the inner test stops two racing threads from each creating a client. The
        /// error handler is therefore attached only once. Settings changed after this point, such
        /// as PortName, do not reach a client that already exists.
        /// </summary>
        private SerialPortClient CommunicationClient
        {
            get
            {
                if (this.m_BroadcastCommunicationClient == null)
                {
                    lock (this.m_SyncRootCommunicationClient)
                    {
                        if (this.m_BroadcastCommunicationClient == null)
                        {
                            this.m_BroadcastCommunicationClient = new SerialPortClient(PortName, BaudRate, Parity, DataBits, StopBits, WriteTimeoutInMilliseconds, ReadTimeoutInMilliseconds, InterframeDelayInMilliseconds);
                            this.m_BroadcastCommunicationClient.ConnectionError += new EventHandler<ConnectionErrorEventArgs>(Client_ConnectionError);
                        }
                    }
                }

                return this.m_BroadcastCommunicationClient;
            }
        }

        /// <summary>
        /// Rate-limits error logging with a one-minute window. If an error is logged at 0 s, one at
        /// 30 s is dropped because 30 s is not more than a minute; one at 65 s is logged and
        /// restarts the window. The sender is cast to ICommunicationClient for its name.
        /// </summary>
        private void Client_ConnectionError(object sender, ConnectionErrorEventArgs e)
        {
            if (DateTime.Now - m_LastCommunicationExceptionLogged > CommunicationExceptionLogInterval)
            {
                Logger.Instance.Write(((ICommunicationClient)sender).Name, e.Exception.ToString(), LogLevel.Error);
                m_LastCommunicationExceptionLogged = DateTime.Now;
            }
        }

        public override ICommunicationClient BroadcastCommunicationClient
        {
            get { return this.CommunicationClient; }
        }

        /// <summary>
        /// Hands the shared serial client and the throttle sleep to the bus queue, then logs the
        /// start with the port name as the log source.
        /// </summary>
        public override void StartUnicastCommandQueue()
        {
            Bus.StartUnicastCommandQueue(this.CommunicationClient, ThrottleSleepMilliseconds);

            Logger.Instance.Write(ToString(), string.Format(CultureInfo.CurrentCulture, Resources.XConverterStartFormat, this.m_PortName), LogLevel.Information);
        }

        /// <summary>
        /// Stops the bus queue first and logs afterwards; the flag is passed through to decide
        /// whether to wait for the worker thread to exit.
        /// </summary>
        public override void StopUnicastCommandQueue(bool waitExecuteThreadQuit)
        {
            Bus.StopUnicastCommandQueue(waitExecuteThreadQuit);

            Logger.Instance.Write(ToString(), string.Format(CultureInfo.CurrentCulture, Resources.XConverterStopFormat, this.m_PortName), LogLevel.Information);
        }

        /// <summary>
        /// Returns the port name, which the start and stop log entries use as their source.
        /// </summary>
        public override string ToString()
        {
            return this.m_PortName;
        }

        #region IXmlSerializable 成员

        [EditorBrowsable(EditorBrowsableState.Never)]
        public XmlSchema GetSchema()
        {
            // This method is reserved and should not be used.
            // When implementing the IXmlSerializable interface, 
            // you should return null from this method. 
            return null;
        }

        /// <summary>
        /// Writes only child elements; the enclosing element comes from the caller's serializer.
        /// Parity and StopBits go out as their integer values. Remarks is always written, empty
        /// when there is no text, and the bus collection is serialized last.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            XmlSerializer busesSerializer = new XmlSerializer(typeof(RS485BusCollection));

            writer.WriteStartElement("PortName");
            writer.WriteValue(PortName);
            writer.WriteEndElement();
            writer.WriteStartElement("BaudRate");
            writer.WriteValue(BaudRate);
            writer.WriteEndElement();
            writer.WriteStartElement("Parity");
            writer.WriteValue((int)Parity);
            writer.WriteEndElement();
            writer.WriteStartElement("DataBits");
            writer.WriteValue(DataBits);
            writer.WriteEndElement();
            writer.WriteStartElement("StopBits");
            writer.WriteValue((int)StopBits);
            writer.WriteEndElement();
            writer.WriteStartElement("WriteTimeoutInMilliseconds");
            writer.WriteValue(WriteTimeoutInMilliseconds);
            writer.WriteEndElement();
            writer.WriteStartElement("ReadTimeoutInMilliseconds");
            writer.WriteValue(ReadTimeoutInMilliseconds);
            writer.WriteEndElement();
            writer.WriteStartElement("InterframeDelayInMilliseconds");
            writer.WriteValue(InterframeDelayInMilliseconds);
            writer.WriteEndElement();
            writer.WriteStartElement("ThrottleSleepMilliseconds");
            writer.WriteValue(ThrottleSleepMilliseconds);
            writer.WriteEndElement();
            writer.WriteStartElement("Remarks");

            if (!string.IsNullOrEmpty(Remarks))
            {
                writer.WriteValue(Remarks);
            }

            writer.WriteEndElement();

            busesSerializer.Serialize(writer, Buses);
        }

        /// <summary>
        /// Reads the same children in the same fixed order WriteXml produces, so reordering
        /// elements in a file breaks loading. An empty Remarks element leaves Remarks unchanged,
        /// and a missing one is skipped.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            XmlSerializer busesSerializer = new XmlSerializer(typeof(RS485BusCollection));

            reader.ReadStartElement(); // <XConverter>
            reader.ReadStartElement(); // <PortName>
            this.m_PortName = reader.ReadContentAsString();
            reader.ReadEndElement(); // </PortName>
            reader.ReadStartElement(); // <BaudRate>
            this.m_BaudRate = reader.ReadContentAsInt();
            reader.ReadEndElement(); // </BaudRate>
            reader.ReadStartElement(); // <Parity>
            this.m_Parity = (Parity)reader.ReadContentAsInt();
            reader.ReadEndElement(); // </Parity>
            reader.ReadStartElement(); // <DataBits>
            this.m_DataBits = reader.ReadContentAsInt();
            reader.ReadEndElement(); // </DataBits>
            reader.ReadStartElement(); // <StopBits>
            this.m_StopBits = (StopBits)reader.ReadContentAsInt();
            reader.ReadEndElement(); // </StopBits>
            reader.ReadStartElement(); // <WriteTimeoutInMilliseconds>
            this.m_WriteTimeoutInMilliseconds = reader.ReadContentAsInt();
            reader.ReadEndElement(); // </WriteTimeoutInMilliseconds>
            reader.ReadStartElement(); // <ReadTimeoutInMilliseconds>
            this.m_ReadTimeoutInMilliseconds = reader.ReadContentAsInt();
            reader.ReadEndElement(); // </ReadTimeoutInMilliseconds>
            reader.ReadStartElement(); // <InterframeDelayInMilliseconds>
            this.m_InterframeDelayInMilliseconds = reader.ReadContentAsInt();
            reader.ReadEndElement(); // </InterframeDelayInMilliseconds>
            reader.ReadStartElement(); // <ThrottleSleepMilliseconds>
            this.ThrottleSleepMilliseconds = reader.ReadContentAsInt();
            reader.ReadEndElement(); // </ThrottleSleepMilliseconds>

            // A self-closing element has no content or end tag, so a single Read steps past it
            // instead of calling ReadStartElement.
            if (reader.Name == "Remarks")
            {
                if (reader.IsEmptyElement)
                {
                    reader.Read(); // <Remarks />
                }
                else
                {
                    reader.ReadStartElement(); // <Remarks>
                    Remarks = reader.ReadContentAsString();
                    reader.ReadEndElement(); // </Remarks>
                }
            }

            Buses = (RS485BusCollection)busesSerializer.Deserialize(reader);

            reader.ReadEndElement(); // </XConverter>
        }

        #endregion

        #region Serialization and Deserialization

        /// <summary>
        /// Uses the runtime type, so a derived class is written with its own serializer; the output
        /// is indented UTF-8 and replaces any existing file.
        /// </summary>
        public void SerializeTo(string xmlFilePath)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(GetType());
            using (XmlTextWriter xmlWriter = new XmlTextWriter(xmlFilePath, Encoding.UTF8))
            {
                xmlWriter.Formatting = Formatting.Indented;
                xmlSerializer.Serialize(xmlWriter, this);
            }
        }

        #endregion

        /// <summary>
        /// Base disposal runs first. Managed fields are cleared only when disposing, but the serial
        /// client is released on both paths, including from the finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                this.m_PortName = null;

                this.m_SyncRootCommunicationClient = null;
            }

            if (m_BroadcastCommunicationClient != null)
            {
                m_BroadcastCommunicationClient.Dispose();
                m_BroadcastCommunicationClient = null;
            }
        }

        ~XConverter()
        {
            Dispose(false);
        }
    }
}
