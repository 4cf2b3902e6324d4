/*
 * Stores PTL devices keyed by their byte address, one per address, and enumerates them in
 * ascending address order through a SortedDictionary. Adding a device at an address already in use
 * replaces the earlier device. Its XML form is a flat run of PtlDevice elements produced by
 * XmlSerializer. ReadXml feeds them back through AddOrUpdate, so if an address appears twice in
 * the file, the last device with that address is kept.
 */
namespace Ptl.Device
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using Ptl.Device.Communication;

    [Serializable]
    [DebuggerDisplay("Count = {Count}")]
    public class PtlDeviceCollection : IEnumerable<PtlDevice>, IXmlSerializable
    {
        private readonly SortedDictionary<byte, PtlDevice> dictionary = new SortedDictionary<byte, PtlDevice>();

        public byte Count
        {
            get
            {
                return (byte)this.dictionary.Count;
            }
        }

        public void AddOrUpdate(PtlDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(@"device");
            }

            // The indexer assignment inserts or overwrites without error. The address is read
            // once, at add time, so the key does not follow later changes to device.Address.
            this.dictionary[device.Address] = device;
        }

        public PtlDevice this[byte address]
        {
            get
            {
                PtlDevice device;
                // TryGetValue leaves the out value at its default on a miss, so an unknown address
                // yields null instead of throwing.
                this.dictionary.TryGetValue(address, out device);
                return device;
            }
        }

        public bool Remove(PtlDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(@"device");
            }

            // Removes whatever device is stored at that address, even if it is a different
            // instance from the one passed in.
            return this.Remove(device.Address);
        }

        public bool Remove(byte address)
        {
            return this.dictionary.Remove(address);
        }

        public void Clear()
        {
            this.dictionary.Clear();
        }

        public IEnumerator<PtlDevice> GetEnumerator()
        {
            return this.dictionary.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.dictionary.Values.GetEnumerator();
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

            XmlSerializer ptlDeviceXs = new XmlSerializer(typeof(PtlDevice));
            // No wrapping element is written here. The enclosing serializer has already opened
            // this collection's element and closes it afterwards.
            foreach (PtlDevice device in this)
            {
                ptlDeviceXs.Serialize(writer, device);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(@"reader");
            }

            XmlSerializer ptlDeviceXs = new XmlSerializer(typeof(PtlDevice));

            // IsEmptyElement is checked before the reader moves on, because a self-closing element
            // has no end tag to read. Each Deserialize call consumes one device element and
            // advances the reader to the next sibling.
            bool empty = reader.IsEmptyElement;
            reader.ReadStartElement();

            if (!empty)
            {
                while (reader.IsStartElement())
                {
                    PtlDevice device = (PtlDevice)ptlDeviceXs.Deserialize(reader);
                    this.AddOrUpdate(device);
                }

                reader.ReadEndElement();
            }
        }
    }
}
