/*
 * Counts communication attempts in two histograms, successes and failures, each mapping a duration
 * in whole milliseconds to how many attempts took that long. Add records one attempt, Merge folds
 * another instance's counts into this one, and the totals sum the buckets on demand. Add, Merge,
 * the totals and WriteXml take the per-instance lock, which SyncRoot exposes, and Merge takes a
 * static lock first. WriteXml and ReadXml carry the same two histograms as nested elements, in
 * ascending duration order because the dictionaries are sorted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Ptl.Device
{
    /// <summary>
    /// 表示通讯统计。
    /// </summary>
    [Serializable()]
    public class CommunicationStatistics : IXmlSerializable
    {
        /// <summary>
        /// Guards both dictionaries of one instance; SyncRoot returns this object so outside code
        /// reading the exposed dictionaries can hold the lock Add and Merge use.
        /// </summary>
        private readonly object instanceSyncLocker = new object();

        /// <summary>
        /// Taken before the two instance locks of a merge, so two merges never take them in opposite
        /// order.
        /// </summary>
        private static readonly object mergeSyncLocker = new object();
        /// <summary>
        /// Sorted keys give ascending durations when enumerated or written to XML.
        /// </summary>
        private readonly SortedDictionary<int, long> successfulCountByMilliseconds = new SortedDictionary<int, long>();
        /// <summary>
        /// Failed attempts are kept apart so their timings can be read separately.
        /// </summary>
        private readonly SortedDictionary<int, long> failedCountByMilliseconds = new SortedDictionary<int, long>();

        public object SyncRoot { get { return this.instanceSyncLocker; } }
        /// <summary>
        /// 获取以毫秒为单位的成功通讯次数的字典。第键为通讯毫秒数，键值为发生的次数。
        /// </summary>
        public SortedDictionary<int, long> SuccessfulCountByMilliseconds { get { return this.successfulCountByMilliseconds; } }

        /// <summary>
        /// 获取以毫秒为单位的失败通讯次数的字典。第键为通讯毫秒数，键值为发生的次数。
        /// </summary>
        public SortedDictionary<int, long> FailedCountByMilliseconds { get { return this.failedCountByMilliseconds; } }

        /// <summary>
        /// 获取总的成功通讯次数。
        /// </summary>
        public long TotalSuccessfulCount
        {
            get
            {
                // Sums under the instance lock so a concurrent Add cannot change the dictionary
                // mid-enumeration; buckets 5 to 2 and 8 to 1 give 3.
                long count = 0;
                lock (this.instanceSyncLocker)
                {
                    foreach (long value in this.successfulCountByMilliseconds.Values)
                    {
                        count = count + value;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// 获取总的失败通讯次数。
        /// </summary>
        public long TotalFailedCount
        {
            get
            {
                // Same summation over the failure buckets.
                long count = 0;
                lock (this.instanceSyncLocker)
                {
                    foreach (long value in this.failedCountByMilliseconds.Values)
                    {
                        count = count + value;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// 获取总的通讯次数。
        /// </summary>
        public long TotalCount { get { return TotalSuccessfulCount + TotalFailedCount; } }

        /// <summary>
        /// 添加通讯统计。
        /// </summary>
        /// <param name="successful">是否成功。</param>
        /// <param name="span">通讯用时范围。</param>
        public void Add(bool successful, TimeSpan span)
        {
            // The cast truncates toward zero, so 12.9 ms lands in bucket 12 and anything under 1
            // ms in bucket 0.
            this.Add(successful, (int)span.TotalMilliseconds);
        }

        /// <summary>
        /// 添加通讯统计。
        /// </summary>
        /// <param name="successful">是否成功。</param>
        /// <param name="milliseconds">通讯毫秒数。</param>
        public void Add(bool successful, int milliseconds)
        {
            lock (this.instanceSyncLocker)
            {
                long count;

                if (successful)
                {
                    // TryGetValue leaves count at 0 for a new duration, so the first attempt at 12
                    // ms stores 1 and the second stores 2.
                    this.successfulCountByMilliseconds.TryGetValue(milliseconds, out count);
                    this.successfulCountByMilliseconds[milliseconds] = ++count;
                }
                else
                {
                    this.failedCountByMilliseconds.TryGetValue(milliseconds, out count);
                    this.failedCountByMilliseconds[milliseconds] = ++count;
                }
            }
        }

        /// <summary>
        /// 合并通讯统计。
        /// </summary>
        /// <param name="another">要合并的通讯统计。</param>
        public void Merge(CommunicationStatistics another)
        {
            // Merging null does nothing. The receiver's lock is taken before the argument's, and
            // only under the merge lock, so merging a pair in opposite directions cannot deadlock.
            if (another == null) return;

            lock (mergeSyncLocker)
            lock (this.instanceSyncLocker)
            {
                lock (another.instanceSyncLocker)
                {
                    long count;
                    // Matching durations add up and new ones are created: 5 to 2 merged with 5 to
                    // 3 and 8 to 1 gives 5 to 5 and 8 to 1, with another left unchanged.
                    foreach (KeyValuePair<int, long> entry in another.successfulCountByMilliseconds)
                    {
                        this.successfulCountByMilliseconds.TryGetValue(entry.Key, out count);
                        this.successfulCountByMilliseconds[entry.Key] = count + entry.Value;
                    }

                    foreach (KeyValuePair<int, long> entry in another.failedCountByMilliseconds)
                    {
                        this.failedCountByMilliseconds.TryGetValue(entry.Key, out count);
                        this.failedCountByMilliseconds[entry.Key] = count + entry.Value;
                    }
                }
            }
        }

        #region IXmlSerializable 成员

        /// <summary>
        /// 将对象转换为其 XML 表示形式。
        /// </summary>
        /// <param name="writer">要向其中写入对象的 XML 流。</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            if (writer == null) throw new ArgumentNullException("writer");

            // One lock section covers both sections, so the XML is a single snapshot that Add and
            // Merge cannot change midway.
            lock (this.instanceSyncLocker)
            {
                // Only the two sections are written and the wrapping element is left to the
                // caller; each entry becomes an item with a milliseconds and a count child.
                writer.WriteStartElement("SuccessfulCountByMilliseconds");

                foreach (KeyValuePair<int, long> value in this.SuccessfulCountByMilliseconds)
                {
                    writer.WriteStartElement("item");
                    writer.WriteStartElement("milliseconds");
                    writer.WriteValue(value.Key);
                    writer.WriteEndElement();
                    writer.WriteStartElement("count");
                    writer.WriteValue(value.Value);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();

                writer.WriteStartElement("FailedCountByMilliseconds");

                foreach (KeyValuePair<int, long> value in this.FailedCountByMilliseconds)
                {
                    writer.WriteStartElement("item");
                    writer.WriteStartElement("milliseconds");
                    writer.WriteValue(value.Key);
                    writer.WriteEndElement();
                    writer.WriteStartElement("count");
                    writer.WriteValue(value.Value);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// 从对象的 XML 表示形成生成该对象。
        /// </summary>
        /// <param name="reader">要从中读取对象的 XML 流。</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ReadXml(System.Xml.XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            // Consumes the wrapper's start tag; the success section must come before the failure
            // section, and no element names are checked.
            reader.ReadStartElement();
            // Emptiness is read before ReadStartElement because a self-closing section has no end
            // tag to consume afterwards.
            bool isEmpty1 = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (!isEmpty1)
            {
                // Items are read until the section's end tag, each as item, then milliseconds,
                // then count.
                while (reader.IsStartElement())
                {
                    reader.ReadStartElement();
                    reader.ReadStartElement();
                    int milliseconds = reader.ReadContentAsInt();
                    reader.ReadEndElement();
                    reader.ReadStartElement();
                    long count = reader.ReadContentAsLong();
                    reader.ReadEndElement();
                    reader.ReadEndElement();
                    // Add rather than the indexer, so a duration that repeats or already exists in
                    // this instance throws ArgumentException instead of being summed.
                    this.SuccessfulCountByMilliseconds.Add(milliseconds, count);
                }
                reader.ReadEndElement();
            }
            bool isEmpty2 = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (!isEmpty2)
            {
                while (reader.IsStartElement())
                {
                    reader.ReadStartElement();
                    reader.ReadStartElement();
                    int milliseconds = reader.ReadContentAsInt();
                    reader.ReadEndElement();
                    reader.ReadStartElement();
                    long count = reader.ReadContentAsLong();
                    reader.ReadEndElement();
                    reader.ReadEndElement();
                    this.FailedCountByMilliseconds.Add(milliseconds, count);
                }
                reader.ReadEndElement();
            }
            // Consumes the wrapper's end tag, leaving the reader past this object.
            reader.ReadEndElement();
        }

        /// <summary>
        /// 返回一个 <see cref="T:System.Xml.Schema.XmlSchema"/>，该对象描述由 <see cref="System.Xml.Serialization.IXmlSerializable.WriteXml(System.Xml.XmlWriter)"/> 方法生成并且由 <see cref="System.Xml.Serialization.IXmlSerializable.ReadXml(System.Xml.XmlReader)"/> 方法使用的对象的 XML 表示形式。
        /// </summary>
        /// <returns>
        /// 描述对象的 XML 表示形式 <see cref="T:System.Xml.Schema.XmlSchema"/> 或 null 的 XMLSchema 引用。
        /// </returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public XmlSchema GetSchema()
        {
            // No inline schema is offered, which is the usual return for IXmlSerializable.
            return null;
        }

        #endregion
    }
}
