/*
 * Event data mapping each Display900UItem to an integer result, plus the FnLongPressed flag, with
 * hand-written XML serialization. WriteXml emits a ResultByItem element holding one KeyValuePair
 * per entry, then a FnLongPressed element. ReadXml consumes exactly that layout by position, not
 * by element name, so the two methods must be changed together.
 */
namespace Ptl.Device
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using Ptl.Device.Communication.Command;

    [Serializable]
    [DebuggerDisplay("Count = {ResultByItem.Count}")]
    public class Ptl900UPressedEventArgs : EventArgs, IXmlSerializable
    {
        /// <summary>
        /// Readonly with no setter, so callers fill this one dictionary in place. ReadXml also adds
        /// into it rather than replacing it.
        /// </summary>
        private readonly Dictionary<Display900UItem, int> _resultByItem = new Dictionary<Display900UItem, int>();

        private bool _fnLongPressed;

        [CLSCompliant(false)]
        public Dictionary<Display900UItem, int> ResultByItem
        {
            get { return this._resultByItem; }
        }

        public bool FnLongPressed
        {
            get { return this._fnLongPressed; }
            set { this._fnLongPressed = value; }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public XmlSchema GetSchema()
        {
            return null;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(@"writer");
            }

            // XmlSerializer cannot handle a Dictionary directly, so each pair is written by hand.
            // The key gets its own serializer, nested inside a Key element.
            XmlSerializer displayXs = new XmlSerializer(typeof(Display900UItem));

            writer.WriteStartElement(@"ResultByItem");
            // Example: an entry with value 3 becomes
            // <KeyValuePair><Key>…item…</Key><Value>3</Value></KeyValuePair>. With no entries, the
            // writer emits a self-closing <ResultByItem />.
            foreach (KeyValuePair<Display900UItem, int> kvp in this.ResultByItem)
            {
                writer.WriteStartElement(@"KeyValuePair");
                writer.WriteStartElement(@"Key");
                displayXs.Serialize(writer, kvp.Key);
                writer.WriteEndElement();
                writer.WriteStartElement(@"Value");
                writer.WriteValue(kvp.Value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }

            writer.WriteEndElement();

            writer.WriteStartElement(@"FnLongPressed");
            writer.WriteValue(this.FnLongPressed);
            writer.WriteEndElement();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(@"reader");
            }

            XmlSerializer displayXs = new XmlSerializer(typeof(Display900UItem));
            // Steps past the start tag of this object's own wrapper element. The final
            // ReadEndElement closes it.
            reader.ReadStartElement();

            // IsEmptyElement must be checked before ReadStartElement moves past the tag. A
            // self-closing ResultByItem has no end tag, so the loop and its ReadEndElement are
            // skipped.
            bool emptyResultByItem = reader.IsEmptyElement;

            reader.ReadStartElement();

            if (!emptyResultByItem)
            {
                // Each pass consumes one KeyValuePair: its start tag, the Key start, the
                // serialized item, the Key end, the Value start, the integer, the Value end and
                // the KeyValuePair end. The loop stops at ResultByItem's end tag.
                while (reader.IsStartElement())
                {
                    reader.ReadStartElement();
                    reader.ReadStartElement();

                    Display900UItem display = (Display900UItem)displayXs.Deserialize(reader);
                    reader.ReadEndElement();

                    reader.ReadStartElement();

                    ushort value = (ushort)reader.ReadContentAsInt();
                    reader.ReadEndElement();
                    reader.ReadEndElement();

                    // Add throws if an item appears twice in the XML or is already in the
                    // dictionary.
                    this.ResultByItem.Add(display, value);
                }

                reader.ReadEndElement();
            }

            // FnLongPressed must come directly after ResultByItem, because elements are read by
            // position.
            reader.ReadStartElement();

            this.FnLongPressed = reader.ReadContentAsBoolean();

            reader.ReadEndElement();

            reader.ReadEndElement();
        }
    }
}
