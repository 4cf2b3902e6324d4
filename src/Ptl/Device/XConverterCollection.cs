/*
 * Holds XConverter objects keyed by port name, so each port appears at most once and enumeration
 * follows sorted key order. XML writing emits each converter as a child element, and reading adds
 * them back through AddOrUpdate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Ptl.Device
{
    [Serializable]
    [DebuggerDisplay("Count = {Count}")]
    public class XConverterCollection : IEnumerable<XConverter>, IXmlSerializable
    {
        /// <summary>
        /// Keyed by PortName with the default string comparer; the sorted order also fixes the
        /// order converters are written to XML.
        /// </summary>
        private readonly SortedDictionary<string, XConverter> m_Dictionary = new SortedDictionary<string, XConverter>();

        public int Count
        {
            get { return m_Dictionary.Count; }
        }

        /// <summary>
        /// Stores under the converter's current port name, replacing any entry that already uses
        /// that name.
        /// </summary>
        public void AddOrUpdate(XConverter xConverter)
        {
            if (xConverter == null)
            {
                throw new ArgumentNullException("xConverter");
            }

            m_Dictionary[xConverter.PortName] = xConverter;
        }

        /// <summary>
        /// Returns null when no converter uses the port name, rather than throwing.
        /// </summary>
        public XConverter this[string portName]
        {
            get
            {
                if (string.IsNullOrEmpty(portName))
                {
                    throw new ArgumentNullException("portName");
                }

                XConverter xConverter;
                m_Dictionary.TryGetValue(portName, out xConverter);

                return xConverter;
            }
        }

        /// <summary>
        /// Removes by the converter's port name, so it removes whatever entry holds that key, even
        /// if it is a different instance.
        /// </summary>
        public bool Remove(XConverter xConverter)
        {
            if (xConverter == null)
            {
                throw new ArgumentNullException("xConverter");
            }

            return Remove(xConverter.PortName);
        }

        public bool Remove(string portName)
        {
            if (string.IsNullOrEmpty(portName))
            {
                throw new ArgumentNullException("portName");
            }

            return m_Dictionary.Remove(portName);
        }

        public void Clear()
        {
            m_Dictionary.Clear();
        }

        #region IEnumerable<XConverter> 成员

        public IEnumerator<XConverter> GetEnumerator()
        {
            return m_Dictionary.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_Dictionary.Values.GetEnumerator();
        }

        #endregion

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
        /// Writes one XConverter element per entry, in sorted port-name order, inside the wrapper
        /// element the caller opens.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            XmlSerializer serializer = new XmlSerializer(typeof(XConverter));
            foreach (XConverter xConverter in this)
            {
                serializer.Serialize(writer, xConverter);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            XmlSerializer serializer = new XmlSerializer(typeof(XConverter));
            // Captured before ReadStartElement because that call moves past the wrapper. For a
            // self-closing wrapper it is the only read, since there are no children and no end
            // tag.
            bool isEmpty = reader.IsEmptyElement;

            reader.ReadStartElement();
            if (!isEmpty)
            {
                // Deserializes children until the wrapper's end tag; if two entries share a port
                // name, the later one replaces the earlier.
                while (reader.IsStartElement())
                {
                    XConverter xConverter = (XConverter)serializer.Deserialize(reader);
                    AddOrUpdate(xConverter);
                }
                reader.ReadEndElement();
            }
        }

        #endregion
    }
}
