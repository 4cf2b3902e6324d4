/*
 * Keeps XRelay objects in a dictionary keyed by the text of each relay's IPEndPoint, so that the
 * text and IPEndPoint overloads reach the same entry. Adding an existing key replaces the relay,
 * and missing keys give null from lookups and false from removals. Enumeration and XML output
 * follow key order, and reading XML adds each serialized relay back through AddOrUpdate.
 */
namespace Ptl.Device
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Net;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    /// <summary>封装一个XRelay的集合。该集合按IPEndPoint进行升序排序。</summary>
    [Serializable]
    [DebuggerDisplay("Count = {Count}")]
    public class XRelayCollection : IEnumerable<XRelay>, IXmlSerializable
    {
        private readonly SortedDictionary<string, XRelay> xRelays = new SortedDictionary<string, XRelay>();

        /// <summary>初始化类<see cref="XRelayCollection"/>的新实例。</summary>
        public XRelayCollection()
        {
        }

        #region 属性&索引
        /// <summary>获取 XRelays 中实际包含的元素数。</summary>
        public int Count
        {
            get
            {
                return this.xRelays.Count;
            }
        }

        /// <summary>更新或添加在 XRelays 的一条记录。</summary>
        public void AddOrUpdate(XRelay xRelay)
        {
            if (xRelay == null)
            {
                throw new ArgumentNullException("xRelay");
            }

            // The key is taken from the endpoint at the time of adding; changing the relay's
            // IPEndPoint later leaves the entry under its old text.
            this.xRelays[xRelay.IPEndPoint.ToString()] = xRelay;
        }

        /// <summary>通过XRelay的IP端口号文本，获取XRelay对象。</summary>
        public XRelay this[string ipEndPointText]
        {
            get
            {
                if (string.IsNullOrEmpty(ipEndPointText))
                {
                    throw new ArgumentNullException("ipEndPointText");
                }

                XRelay xRelay;
                // Returns null rather than throwing when no relay has this endpoint text.
                this.xRelays.TryGetValue(ipEndPointText, out xRelay);
                return xRelay;
            }
        }

        /// <summary>通过XRelay的IP端口号，获取XRelay对象。</summary>
        public XRelay this[IPEndPoint ipEndPoint]
        {
            get
            {
                if (ipEndPoint == null)
                {
                    throw new ArgumentNullException("ipEndPoint");
                }

                // The endpoint is turned into the same text form used as the key when adding.
                return this[ipEndPoint.ToString()];
            }
        }

        /// <summary>移除指定XRelay对象。</summary>
        public bool Remove(XRelay xRelay)
        {
            if (xRelay == null)
            {
                throw new ArgumentNullException("xRelay");
            }

            // Looks up by the relay's current endpoint, so it misses an entry whose relay endpoint
            // changed after it was added.
            return this.Remove(xRelay.IPEndPoint);
        }

        /// <summary>通过XRelay的IP端口号文本，移除XRelay对象。</summary>
        public bool Remove(string ipEndPointText)
        {
            if (string.IsNullOrEmpty(ipEndPointText))
            {
                throw new ArgumentNullException("ipEndPointText");
            }

            // Returns false when the key is absent.
            return this.xRelays.Remove(ipEndPointText);
        }

        /// <summary>通过XRelay的IP端口号，移除XRelay对象。</summary>
        public bool Remove(IPEndPoint ipEndPoint)
        {
            if (ipEndPoint == null)
            {
                throw new ArgumentNullException("ipEndPoint");
            }

            return this.Remove(ipEndPoint.ToString());
        }
        #endregion

        #region 公共方法
        /// <summary>从<see cref="XRelayCollection"/>中移除所有对象。</summary>
        public void Clear()
        {
            this.xRelays.Clear();
        }

        /// <summary> 返回XRelay的集合可用于枚举。 </summary>
        public IEnumerator<XRelay> GetEnumerator()
        {
            // Yields relays in the textual key order of the sorted dictionary.
            return this.xRelays.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.xRelays.Values.GetEnumerator();
        }
        #endregion

        #region IXmlSerializable 成员
        /// <summary>返回序列化文件的<see cref="XmlSchema"/>。</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public XmlSchema GetSchema()
        {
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

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(XRelay));
            foreach (XRelay xRelay in this)
            {
                // Each relay is wrapped in its own element by XmlSerializer, with XRelay.WriteXml
                // writing the content.
                xmlSerializer.Serialize(writer, xRelay);
            }
        }

        /// <summary>从<see cref="XmlReader"/>中反序列化类。</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(XRelay));
            // Captured before ReadStartElement, because an empty element has no end tag to consume
            // afterwards.
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (!isEmpty)
            {
                while (reader.IsStartElement())
                {
                    // A later relay with the same endpoint text overwrites an earlier one, so the
                    // resulting count can be smaller than the number of elements read.
                    XRelay xRelay = (XRelay)xmlSerializer.Deserialize(reader);
                    this.AddOrUpdate(xRelay);
                }

                // Consumes the collection's closing tag once no further relay start element
                // follows.
                reader.ReadEndElement();
            }
        }
        #endregion
    }
}
