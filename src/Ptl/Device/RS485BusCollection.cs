using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Diagnostics;

namespace Ptl.Device
{
    /// <summary>
    /// RS485总线集合
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Count = {Count}")]
    public class RS485BusCollection : IEnumerable<RS485Bus>, IXmlSerializable
    {
        /// <summary>
        /// A sorted map keeps enumeration and XML output in ascending index order, whatever order
        /// the buses were added in.
        /// </summary>
        private readonly SortedDictionary<byte, RS485Bus> dictionary = new SortedDictionary<byte, RS485Bus>();

        /// <summary>
        /// Initialize instance.
        /// </summary>
        public RS485BusCollection() : this(0)
        {
        }

        /// <summary>
        /// Initialize instance.
        /// Create 'count' buses.
        /// </summary>
        /// <param name="count">The count of RS485 buses.</param>
        public RS485BusCollection(byte count)
        {
            // Creates buses 0 to count-1. Count 0 leaves the collection empty.
            for (byte i = 0; i < count; i++)
            {
                this.dictionary.Add(i, new RS485Bus(i));
            }
        }

        /// <summary>
        /// RS485总线总数
        /// </summary>
        public byte Count
        {
            // A byte can hold at most 256 buses, and the keys are bytes, so the count always fits.
            get { return (byte)this.dictionary.Count; }
        }

        /// <summary>
        /// Get a RS485Bus instance by its name.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">
        /// bus index was out of range.
        /// </exception>
        public RS485Bus this[RS485BusName busName]
        {
            get { return this[(byte)busName]; }
            protected set { this[(byte)busName] = value; }
        }

        /// <summary>
        /// Get a RS485Bus instance by the index.
        /// </summary>
        /// <param name="index">RS485总线索引</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// bus index was out of range.
        /// </exception>
        public RS485Bus this[int index]
        {
            get
            {
                RS485Bus bus;
                // An index that is missing or outside 0–255 returns null instead of throwing. The
                // (byte) cast wraps values, so 256 finds bus 0.
                this.dictionary.TryGetValue((byte)index, out bus);
                return bus;
            }
            protected set
            {
                if (value == null) throw new ArgumentNullException("value");
                // The bus's own Index must equal the slot it is stored in, so the keys and
                // Bus.Index never disagree.
                if (value.Index != index) throw new ArgumentOutOfRangeException("value");

                // Fills any gaps below the index with new empty buses. Example: setting bus 3 into
                // an empty collection also creates buses 0, 1 and 2, so the indexes stay
                // contiguous.
                for (byte i = 0; i < index; i++)
                {
                    if (this.dictionary.ContainsKey(i)) continue;

                    this.dictionary[i] = new RS485Bus(i);
                }

                this.dictionary[value.Index] = value;
            }
        }

        /// <summary>
        /// 获取一个可循环访问集合的枚举数。
        /// </summary>
        /// <returns>
        /// 用于 <seealso cref="RS485BusCollection"/> 的 <seealso cref="IEnumerator&lt;RS485Bus&gt;"/>。
        /// </returns>
        public IEnumerator<RS485Bus> GetEnumerator()
        {
            return this.dictionary.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.dictionary.Values.GetEnumerator();
        }

        #region IXmlSerializable接口实现

        /// <summary>
        /// 生成对象的 XML 表示形式。这是默认实现，由于本类型及其包含成员均可支持序列化，总是返回null（Nothing）。
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// 将对象转换为 XML 表示形式。
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            XmlSerializer s = new XmlSerializer(typeof(RS485Bus));
            foreach (RS485Bus bus in this)
            {
                s.Serialize(writer, bus);
            }
        }

        /// <summary>
        /// 从对象的 XML 表示形式生成该对象。
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            XmlSerializer s = new XmlSerializer(typeof(RS485Bus));

            // IsEmptyElement must be read before ReadStartElement moves past the element. An empty
            // element has no end tag to read.
            bool b = reader.IsEmptyElement;
            reader.ReadStartElement();//RS485Buses 
            if (!b)
            {
                while (reader.IsStartElement())
                {
                    RS485Bus bus = (RS485Bus)s.Deserialize(reader);
                    // Loading into a collection that already holds buses keeps the existing ones
                    // and replaces only buses with the same index.
                    this[bus.Index] = bus;
                }
                reader.ReadEndElement();//RS485Buses 
            }
        }

        #endregion
    }
}
