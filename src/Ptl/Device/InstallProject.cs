/*
 * Holds one installation's settings: a name, a description and three channel collections (gates,
 * converters, relays), read from and written to an XML file with XmlSerializer.
 * CommunicationChannels merges the three collections into one list, in gate, converter, relay
 * order. The heartbeat generator is created on first access and is given this project. It is
 * excluded from binary serialization and rebuilt on demand for each instance.
 */
namespace Ptl.Device
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;
    using Ptl.Device.Communication;

    [Serializable]
    public class InstallProject
    {
        /// <summary>
        /// Guards only the lazy creation of the heartbeat generator. The channel collections are
        /// not locked anywhere in this class.
        /// </summary>
        private readonly object lockProject = new object();

        private string _name;

        private string _description;

        /// <summary>
        /// Each collection starts as an instance, and the setters below reject null, so a project
        /// never exposes a null collection.
        /// </summary>
        private XGateCollection _xgates = new XGateCollection();

        private XConverterCollection _xconverters = new XConverterCollection();

        private XRelayCollection _xrelays = new XRelayCollection();

        /// <summary>
        /// Excluded from binary serialization, so after deserialization the field is null until the
        /// HeartbeatGenerator getter recreates it.
        /// </summary>
        [NonSerialized]
        private HeartbeatGenerator _heartbeatGenerator;

        /// <summary>
        /// Opens the file read-only and lets XmlSerializer build the whole object graph. A missing
        /// file throws from the FileStream constructor. Malformed XML throws
        /// InvalidOperationException from Deserialize. The stream is closed by the using block
        /// either way.
        /// </summary>
        public static InstallProject DeserializeFrom(string xmlFilePath)
        {
            XmlSerializer xs = new XmlSerializer(typeof(InstallProject));

            using (FileStream fs = new FileStream(xmlFilePath, FileMode.Open, FileAccess.Read))
            {
                return (InstallProject)xs.Deserialize(fs);
            }
        }

        public string Name
        {
            get
            {
                return this._name;
            }

            set
            {
                this._name = value;
            }
        }

        public string Description
        {
            get
            {
                return this._description;
            }

            set
            {
                this._description = value;
            }
        }

        public XGateCollection XGates
        {
            get
            {
                return this._xgates;
            }

            set
            {
                // Rejecting null keeps every collection non-null, which CommunicationChannels
                // relies on when it enumerates all three.
                if (value == null)
                {
                    throw new ArgumentNullException(@"value");
                }

                this._xgates = value;
            }
        }

        public XConverterCollection XConverters
        {
            get
            {
                return this._xconverters;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(@"value");
                }

                this._xconverters = value;
            }
        }

        public XRelayCollection XRelays
        {
            get
            {
                return this._xrelays;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(@"value");
                }

                this._xrelays = value;
            }
        }

        [XmlIgnore]
        [SoapIgnore]
        public IEnumerable<XChannelBase> CommunicationChannels
        {
            get
            {
                // A new list is built on every read, so callers get a snapshot. Later changes to
                // the collections do not show up in a list already returned, and adding to the
                // returned list does not change the project.
                List<XChannelBase> list = new List<XChannelBase>();

                foreach (XGate xgate in this.XGates)
                {
                    list.Add(xgate);
                }

                foreach (XConverter xconverter in this.XConverters)
                {
                    list.Add(xconverter);
                }

                foreach (XRelay xrelay in this.XRelays)
                {
                    list.Add(xrelay);
                }

                return list;
            }
        }

        public HeartbeatGenerator HeartbeatGenerator
        {
            get
            {
                // Double-checked locking: the outer check skips the lock once the generator
                // exists. The inner check stops two threads that both saw null from each creating
                // a generator.
                if (this._heartbeatGenerator == null)
                {
                    lock (this.lockProject)
                    {
                        if (this._heartbeatGenerator == null)
                        {
                            this._heartbeatGenerator = new HeartbeatGenerator(this);
                        }
                    }
                }

                return this._heartbeatGenerator;
            }
        }

        public void SerializeTo(string xmlFilePath)
        {
            // GetType() is used rather than typeof, so a derived project type is serialized with
            // its own members.
            XmlSerializer xs = new XmlSerializer(this.GetType());
            // Creates or overwrites the file. The using block disposes the writer, which flushes
            // the output even if Serialize throws.
            using (XmlTextWriter writer = new XmlTextWriter(xmlFilePath, Encoding.UTF8))
            {
                writer.Formatting = Formatting.Indented;
                xs.Serialize(writer, this);
            }
        }
    }
}
