using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Ptl.Device
{
    /// <summary>
    /// 表示包含<see cref="IOPort"/>的强类型集合。
    /// </summary>
    /// <typeparam name="T">继承 <see cref="IOPort"/> 的某种类型的<see cref="IOPort"/>。</typeparam>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("Count = {Count}")]
    public class IOPortCollection<T> : IEnumerable<T>, IEnumerable, IXmlSerializable where T : IOPort, new()
    {
        /// <summary>
        /// Keys are port indexes, so enumeration and XML output always run in ascending index order
        /// regardless of insertion order.
        /// </summary>
        private readonly SortedDictionary<byte, T> dictionary = new SortedDictionary<byte, T>();

        #region 构造函数
        /// <summary>
        /// 初始化 <see cref="IOPortCollection"/> 的新实例。
        /// </summary>
        public IOPortCollection()
        {
        }

        /// <summary>
        /// 使用给定的 <see cref="PtlDevice"/> 和数量初始化 <see cref="IOPortCollection"/> 的新实例。
        /// </summary>
        /// <param name="owner"><see cref="IOPort"/> 的拥有者。</param>
        /// <param name="count">端口数量。</param>
        /// <exception cref="ArgumentNullException"><paramref name="owner"/> 参数为 <c>null</c>。</exception>
        public IOPortCollection(PtlDevice owner, byte count)
        {
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }

            // Indexes run 0 to count-1; a count of 0 leaves the collection empty.
            for (byte i = 0; i < count; i++)
            {
                T ioPort = new T();
                ioPort.Owner = owner;
                ioPort.Index = i;
                dictionary.Add(i, ioPort);
            }
        } 
        #endregion

        #region 属性
        /// <summary>
        /// 包含在 <see cref="IOPortCollection"/> 中的项数。
        /// </summary>
        public byte Count
        {
            // Keys are bytes, so there are never more than 256 entries and the cast cannot lose
            // count.
            get { return (byte)dictionary.Count; }
        } 
        #endregion

        #region 索引器
        /// <summary>
        /// 获取或设置 IO 对象的索引器(指定输入端口名称)。
        /// </summary>
        /// <param name="inputPortName">
        /// 输入端口的名称。
        /// </param>
        /// <returns>
        /// 指定位置 <paramref name="inputPortName"/> 的 <see cref="IOPort"/>。
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <para><paramref name="inputPortName"/> 为 <see cref="InputPortName.All"/>。</para>
        /// 或<para>指定了无效的输入端口名称。</para>
        /// </exception>
        public T this[InputPortName inputPortName]
        {
            // The enum value is used directly as the port index, so an enum value beyond Count
            // throws like any out-of-range index.
            get { return this[(byte)inputPortName]; }
            set { this[(byte)inputPortName] = value; }
        }

        /// <summary>
        /// 获取或设置 IO 对象的索引器(指定输出端口名称)。
        /// </summary>
        /// <param name="outputPortName">
        /// 输出端口名称。
        /// </param>
        /// <returns>
        /// 指定位置 <paramref name="outputPortName"/> 的 <see cref="Lighthouse"/>。
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <para><paramref name="outputPortName"/> 为 <see cref="OutputPortName.All"/>。</para>
        /// 或<para>指定了无效的输出端口名称。</para>
        /// </exception>
        public T this[OutputPortName outputPortName]
        {
            get { return this[(byte)outputPortName]; }
            set { this[(byte)outputPortName] = value; }
        }

        /// <summary>
        /// 获取或设置 IO 对象的索引器。
        /// </summary>
        /// <param name="index">IO 对象的位置。</param>
        /// <returns>指定位置 <paramref name="index"/> 的 IO 对象。</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> 超出有效范围(取决于 IO 个数)。</exception>
        /// <exception cref="ArgumentNullException"><paramref name="value"/> 参数为 <c>null</c>。</exception>
        public T this[int index]
        {
            get
            {
                // Only the upper bound is checked; a negative index casts to a byte key that is
                // not present, so TryGetValue leaves the default (null) instead of throwing.
                if (index >= dictionary.Count)
                {
                    throw new ArgumentOutOfRangeException("index");
                }
                T ioPort;
                dictionary.TryGetValue((byte)index, out ioPort);
                return ioPort;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                // The port's own Index must equal the slot it is stored in, so the key and
                // IOPort.Index always agree.
                if (value.Index != index)
                {
                    throw new ArgumentOutOfRangeException("index");
                }
                // Any missing lower slots are filled with fresh ports owned by the same owner,
                // keeping keys contiguous from 0. Example: setting index 3 on an empty collection
                // creates ports 0, 1 and 2 first, and Count becomes 4.
                for (byte i = 0; i < index; i++)
                {
                    if (!dictionary.ContainsKey(i))
                    {
                        T ioPort = new T();
                        ioPort.Owner = value.Owner;
                        ioPort.Index = i;
                        dictionary[i] = ioPort;
                    }
                }
                // An existing port at this index is replaced, not duplicated.
                dictionary[(byte)index] = value;
            }
        }
        #endregion

        #region IEnumerable<T> 成员
        /// <summary>
        /// 返回循环访问 <see cref="IOPortCollection"/> 的枚举数。
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return dictionary.Values.GetEnumerator();
        }
        #endregion

        #region IEnumerable 成员
        IEnumerator IEnumerable.GetEnumerator()
        {
            return dictionary.Values.GetEnumerator();
        }
        #endregion

        #region IXmlSerializable 成员
        /// <summary>
        /// 此方法是保留方法，请不要使用。若要自定义架构，请将一个 <see cref="XmlSchemaProviderAttribute"/> 应用于该类并指定返回此 XML 对象的架构的静态方法的名称。运行时，XML 序列化程序将调用该静态方法获取自定义的架构。
        /// </summary>
        /// <returns>
        /// 描述 XML 形式的对象的 <see cref="XmlSchema"/>。
        /// </returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// 将对象转换为它的 XML 表示形式。
        /// </summary>
        /// <param name="writer">要将对象序列化到其中的 <see cref="XmlWriter"/> 流。</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Each port is written as its own T element, in ascending index order.
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            foreach (T ioPort in this)
            {
                serializer.Serialize(writer, ioPort);
            }
        }

        /// <summary>
        /// 按对象的 XML 表示形式生成该对象。
        /// </summary>
        /// <param name="reader">要从其中对对象进行反序列化的 <see cref="XmlReader"/> 流。</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            XmlSerializer serializer = new XmlSerializer(typeof(T));
            // Must be read before ReadStartElement, which consumes an empty element together with
            // its start tag, leaving no end tag to read.
            bool wasEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();

            if (!wasEmpty)
            {
                // 注意 不能使用 for 循环，因为 reader.Depth 在反序列化后已经改变。
                while (reader.IsStartElement())
                {
                    // Each Deserialize call consumes a whole child element, so the loop stops at
                    // the collection's end tag.
                    T ioPort = (T)serializer.Deserialize(reader);

                    // Placed by the Index stored in the XML, so gaps are filled with default ports
                    // and a repeated index overwrites the earlier one.
                    this[ioPort.Index] = ioPort;
                }

                // Only read when the element had content; an empty element has no separate end
                // tag.
                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// 请不要使用此方法。
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Add(object o)
        {
            // Present so XmlSerializer can treat the type as a collection; adding through it is
            // not supported.
            throw new NotSupportedException();
        }
        #endregion
    }
}
