/*
 * Stores XGate objects keyed by the string form of their IPEndPoint in a SortedDictionary, so
 * enumeration follows key order and a second gate with the same endpoint replaces the first.
 * Lookups and removals by string or IPAddress parse the text, add XGate.DefaultIPEndPointPort and
 * fall through to the IPEndPoint overloads. The IXmlSerializable members write each gate as its
 * own XGate element and read them back through AddOrUpdate.
 */
using Ptl.Device.Communication;
using Ptl.Device.Communication.Command;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;
using System.Diagnostics;
using System.Net;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Net.Sockets;

namespace Ptl.Device {
    [Serializable]
    [DebuggerDisplay("Count = {Count}")]
    public class XGateCollection : IEnumerable<XGate>, IXmlSerializable {
        private readonly SortedDictionary<string, XGate> _items = new SortedDictionary<string, XGate>();
        public int Count {
            get {
                return this._items.Count;
            }
        }

        public void AddOrUpdate(XGate xGate) {
            if (xGate == null) {
                throw new ArgumentNullException("xGate");
            }

            // The key is the endpoint text in address:port form, so equal endpoints share one
            // entry.
            this._items[xGate.IPEndPoint.ToString()] = xGate;
        }

        public XGate this[string ip] {
            get {
                if (string.IsNullOrEmpty(ip)) {
                    throw new ArgumentNullException("ip");
                }

                // IPAddress.Parse throws FormatException on text that is not an IP address.
                IPAddress iPAddress = IPAddress.Parse(ip);
                return this[iPAddress];
            }
        }

        public XGate this[System.Net.IPAddress ip] {
            get {
                if (ip == null) {
                    throw new ArgumentNullException("ip");
                }

                // Only the default port is tried here, so a gate on another port can be found only
                // through the IPEndPoint indexer.
                IPEndPoint iPEndPoint = new IPEndPoint(ip, XGate.DefaultIPEndPointPort);
                return this[iPEndPoint];
            }
        }

        public XGate this[System.Net.IPEndPoint ipEndPoint] {
            get {
                if (ipEndPoint == null) {
                    throw new ArgumentNullException("ipEndPoint");
                }

                XGate xGate;
                // A missing key leaves xGate null, so this indexer returns null instead of
                // throwing.
                this._items.TryGetValue(ipEndPoint.ToString(), out xGate);

                return xGate;
            }
        }

        public bool Remove(XGate xGate) {
            if (xGate == null) {
                throw new ArgumentNullException("xGate");
            }

            // Removes whatever is stored under this gate's endpoint, even a different instance
            // with the same endpoint.
            return this.Remove(xGate.IPEndPoint);
        }
        public bool Remove(string ip) {
            if (string.IsNullOrEmpty(ip)) {
                throw new ArgumentNullException("ip");
            }

            IPAddress iPAddress = IPAddress.Parse(ip);
            return this.Remove(iPAddress);
        }
        public bool Remove(System.Net.IPAddress ip) {
            if (ip == null) {
                throw new ArgumentNullException("ip");
            }

            IPEndPoint iPEndPoint = new IPEndPoint(ip, XGate.DefaultIPEndPointPort);
            return this.Remove(iPEndPoint);
        }
        public bool Remove(IPEndPoint ipEndPoint) {
            if (ipEndPoint == null) {
                throw new ArgumentNullException("ipEndPoint");
            }

            // False when no gate has that endpoint.
            return this._items.Remove(ipEndPoint.ToString());
        }

        public void Clear() {
            this._items.Clear();
        }

        #region IEnumerable<XGate> of IEnumerator

        public IEnumerator<XGate> GetEnumerator() {
            // SortedDictionary enumerators throw InvalidOperationException if the collection
            // changes during enumeration.
            return this._items.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return this._items.Values.GetEnumerator();
        }

        #endregion IEnumerable<XGate> of IEnumerator

        [EditorBrowsable(EditorBrowsableState.Never)]
        public System.Xml.Schema.XmlSchema GetSchema() {
            return null;
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void WriteXml(XmlWriter writer) {
            if (writer == null) {
                throw new ArgumentNullException("writer");
            }

            // The writer is already inside the collection's wrapper element, so each gate becomes
            // a child XGate element.
            XmlSerializer itemSerializer = new XmlSerializer(typeof(XGate));

            foreach (var item in this) {
                itemSerializer.Serialize(writer, item);
            }
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ReadXml(XmlReader reader) {
            if (reader == null) {
                throw new ArgumentNullException("reader");
            }

            XmlSerializer itemSerializer = new XmlSerializer(typeof(XGate));

            // IsEmptyElement must be read before ReadStartElement moves past the element; an empty
            // element has no end tag, so ReadEndElement is skipped in that case.
            bool isInitiallyEmpty = reader.IsEmptyElement;

            reader.ReadStartElement();

            if (!isInitiallyEmpty) {
                // IsStartElement skips whitespace and stops at the wrapper's end tag; items are
                // added to the current contents without clearing them, and a later duplicate
                // endpoint overwrites an earlier one.
                while (reader.IsStartElement()) {
                    XGate item = (XGate)itemSerializer.Deserialize(reader);

                    this.AddOrUpdate(item);
                }
                reader.ReadEndElement();
            }
        }
    }
}
