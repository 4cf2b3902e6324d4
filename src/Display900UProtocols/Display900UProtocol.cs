/*
 * Serializes a list of display items, together with light, background, page and option settings,
 * into one unicast frame for a 900U device. ToSendData first rejects an empty list, a list longer
 * than Ptl900U.MaxDeviceStoredItemsCount, or any null item. It then picks a layout by DeviceType:
 * multi-item records for the P31 to P35, H424, S1 and S2 group and for S26; single-item records
 * for S3 and S36; and fixed-size count-only frames for P05/P06 and for all remaining types. The
 * record layouts also set the static Ptl900U.MaxDescriptionLength as a side effect.
 */
namespace Display900UProtocols
{
    using System;
    using System.Collections.ObjectModel;
    using System.Text;
    using Ptl.Device;
    using Ptl.Device.Communication.Command;
    using Ptl.Device.Communication.Protocol;
    using Ptl.Device.Communication.Protocol.Unicast;
    using Ptl.Device.Properties;

    [Serializable]
    internal class Display900UProtocol : IUnicastProtocol, IProtocol
    {
        /// <summary>
        /// Defaults to the enum's zero value. Any type not named in a branch uses the final
        /// fallback layout.
        /// </summary>
        private Ptl900UType deviceType;
        private LightMode lightMode = LightMode.Default;
        /// <summary>
        /// Has no setter, so callers fill this same collection in place. Items are checked only
        /// when ToSendData runs.
        /// </summary>
        private readonly Collection<Display900UItem> items = new Collection<Display900UItem>();
        private SoundMode soundMode;
        private SurfaceBackground surfaceBackground;
        /// <summary>
        /// Goes into the high four bits of byte 8, so values above 15 spill past the byte cast.
        /// </summary>
        private byte page;
        /// <summary>
        /// Sent unchanged as byte 9 in every layout.
        /// </summary>
        private byte option;

        public Ptl900UType DeviceType
        {
            get
            {
                return this.deviceType;
            }
            set
            {
                this.deviceType = value;
            }
        }

        public LightMode LightMode
        {
            get
            {
                return this.lightMode;
            }
            set
            {
                // A null value is replaced by LightMode.Default, so ToByte can always be called.
                LightMode e = value ?? LightMode.Default;
                this.lightMode = e;
            }
        }

        public SoundMode SoundMode
        {
            get
            {
                return this.soundMode;
            }
            set
            {
                this.soundMode = value;
            }
        }

        public SurfaceBackground SurfaceBackground
        {
            get
            {
                return this.surfaceBackground;
            }
            set
            {
                this.surfaceBackground = value;
            }
        }

        public byte Page
        {
            get
            {
                return this.page;
            }
            set
            {
                this.page = value;
            }
        }

        public byte Option
        {
            get
            {
                return this.option;
            }
            set
            {
                this.option = value;
            }
        }

        public Collection<Display900UItem> Items
        {
            get
            {
                return this.items;
            }
        }

        public byte[] ToSendData()
        {
            // All three checks run before any buffer is built. A bad list therefore throws
            // InvalidOperationException without building a frame or changing MaxDescriptionLength.
            if (this.Items.Count == 0)
            {
                throw new InvalidOperationException(Resources.Display900UItemsCanNotBeEmpty);
            }
            if (this.Items.Count > Ptl900U.MaxDeviceStoredItemsCount)
            {
                throw new InvalidOperationException(Resources.Display900UItemsCountCanNotBiggerThanMaxDeviceStoredItemsCount);
            }
            foreach (Display900UItem current in this.Items)
            {
                if (current == null)
                {
                    throw new InvalidOperationException(Resources.Display900UItemCanNotBeNull);
                }
            }
            byte[] buffer;
            // Each item becomes one record. S1 and S2 records carry name, description, direction,
            // unit and long sublocation, while the other types carry only a batch code. Every
            // record ends with the sublocation and a two-byte count.
            if ((this.DeviceType == Ptl900UType.P31) || (this.DeviceType == Ptl900UType.P32) || (this.DeviceType == Ptl900UType.P33) || (this.DeviceType == Ptl900UType.P34) || (this.DeviceType == Ptl900UType.P35) || (this.DeviceType == Ptl900UType.H424) || (this.DeviceType == Ptl900UType.S1) || (this.DeviceType == Ptl900UType.S2))
            {
                // Sets a shared static value. Any later reader of Ptl900U.MaxDescriptionLength
                // sees the value left by the most recent frame that was built.
                Ptl900U.MaxDescriptionLength = 60;
                int textLength = 0;
                foreach (Display900UItem item in this.Items)
                {
                    if ((this.DeviceType == Ptl900UType.S1) || (this.DeviceType == Ptl900UType.S2))
                    {
                        // Name and description each count their bytes plus a zero terminator, then
                        // 1 is added for direction, 2 for unit and 4 for long sublocation. The
                        // copy loops write Unit and LongSubLocation whole, so they must encode to
                        // exactly 2 and 4 bytes for index to end at the buffer's end.
                        textLength += Ptl900U.SurfaceTextEncoding.GetByteCount(item.Name) + 1;
                        textLength += Ptl900U.SurfaceTextEncoding.GetByteCount(item.Description) + 1;
                        textLength++;
                        textLength += 2;
                        textLength += 4;
                    }
                    else
                    {
                        // BatchCode is sent one byte per character, so its character count equals
                        // its byte count.
                        textLength += item.BatchCode.Length;
                    }
                }
                // The count term is one per-item length byte, except that the last item gets none
                // when there are several items. The 3 per item covers the sublocation and two
                // count bytes. Example: 2 items with textLength = 8 give 10 + 1 + 6 + 8 = 25 bytes.
                buffer = new byte[(10 + ((this.Items.Count == 1) ? this.Items.Count : (this.Items.Count - 1))) + (3 * this.Items.Count) + textLength];
                buffer[0] = 0x10;
                buffer[1] = 0;
                // Background is sent here and in the S layouts. P05/P06 and the fallback layout
                // send 0 in this position.
                buffer[2] = (byte) this.SurfaceBackground;
                buffer[3] = 0;
                buffer[4] = 1;
                // Counts the bytes after the first six: the 25-byte example stores 19.
                buffer[5] = (byte) (buffer.Length - 6);
                buffer[6] = 3;
                buffer[7] = this.LightMode.ToByte();
                // Page goes in the high four bits and the item count in the low four. For example,
                // page 2 with 3 items gives 0x23. The cast keeps only the low eight bits of the
                // sum.
                buffer[8] = (byte) ((this.Page * 0x10) + this.Items.Count);
                buffer[9] = this.Option;
                int index = 10;
                for (int i = 0; i < this.Items.Count; i++)
                {
                    Display900UItem item = this.Items[i];
                    if ((this.DeviceType == Ptl900UType.S1) || (this.DeviceType == Ptl900UType.S2))
                    {
                        byte[] nameBytes = Ptl900U.SurfaceTextEncoding.GetBytes(item.Name);
                        byte[] descriptionBytes = Ptl900U.SurfaceTextEncoding.GetBytes(item.Description);
                        byte direction = (byte) item.Direction;
                        byte[] unitBytes = Ptl900U.SurfaceTextEncoding.GetBytes(item.Unit);
                        byte[] longSubLocationBytes = Encoding.ASCII.GetBytes(item.LongSubLocation);
                        if ((this.Items.Count == 1) || (i < (this.Items.Count - 1)))
                        {
                            // The record length matches this item's textLength terms. A name of 4
                            // bytes and a description of 6 give 5 + 7 + 1 + 2 + 4 = 19.
                            buffer[index++] = (byte) (((nameBytes.Length + 1) + (descriptionBytes.Length + 1)) + 1 + 2 + 4);
                        }
                        foreach (byte b in nameBytes)
                        {
                            buffer[index++] = b;
                        }
                        buffer[index++] = 0;
                        foreach (byte b in descriptionBytes)
                        {
                            buffer[index++] = b;
                        }
                        buffer[index++] = 0;
                        buffer[index++] = direction;
                        foreach (byte b in unitBytes)
                        {
                            buffer[index++] = b;
                        }
                        foreach (byte b in longSubLocationBytes)
                        {
                            buffer[index++] = b;
                        }
                    }
                    else
                    {
                        if ((this.Items.Count == 1) || (i < (this.Items.Count - 1)))
                        {
                            buffer[index++] = (byte) item.BatchCode.Length;
                        }
                        for (int k = 0; k < item.BatchCode.Length; k++)
                        {
                            // Each char is cast to a byte, which keeps its low eight bits.
                            buffer[index++] = (byte) item.BatchCode[k];
                        }
                    }
                    // The count is written high byte first, so a Count of 300 goes out as 0x01
                    // then 0x2C.
                    buffer[index++] = item.SubLocation;
                    buffer[index++] = (byte) (item.Count / 0x100);
                    buffer[index++] = (byte) (item.Count % 0x100);
                }
            }
            else if (this.DeviceType == Ptl900UType.S3)
            {
                // Only the first item is encoded here. The description limit rises to 112, and the
                // left-down and right-down texts reserve 10 bytes each.
                Ptl900U.MaxDescriptionLength = 112;
                int textLength = 0;
                Display900UItem item = this.Items[0];
                textLength += Ptl900U.SurfaceTextEncoding.GetByteCount(item.Name) + 1;
                textLength += Ptl900U.SurfaceTextEncoding.GetByteCount(item.Description) + 1;
                textLength++;
                textLength += 10;
                textLength += 10;
                // With one item whose name and description encode to 4 and 6 bytes, textLength is
                // 5 + 7 + 1 + 10 + 10 = 33 and the frame is 10 + 1 + 3 + 33 = 47 bytes.
                buffer = new byte[(10 + ((this.Items.Count == 1) ? this.Items.Count : (this.Items.Count - 1))) + (3 * this.Items.Count) + textLength];
                buffer[0] = 0x10;
                buffer[1] = 0;
                buffer[2] = (byte) this.SurfaceBackground;
                buffer[3] = 0;
                buffer[4] = 1;
                buffer[5] = (byte) (buffer.Length - 6);
                buffer[6] = 4;
                buffer[7] = this.LightMode.ToByte();
                buffer[8] = (byte) ((this.Page * 0x10) + this.Items.Count);
                buffer[9] = this.Option;
                int index = 10;
                byte[] nameBytes = Ptl900U.SurfaceTextEncoding.GetBytes(item.Name);
                byte[] descriptionBytes = Ptl900U.SurfaceTextEncoding.GetBytes(item.Description);
                byte direction = (byte) item.Direction;
                byte[] leftDownBytes = Ptl900U.SurfaceTextEncoding.GetBytes(item.LeftDown);
                byte[] rightDownBytes = Ptl900U.SurfaceTextEncoding.GetBytes(item.RightDown);
                // The single record's length covers the terminated name and description, the
                // direction byte, and 10 bytes each for the left-down and right-down texts.
                buffer[index++] = (byte) (((nameBytes.Length + 1) + (descriptionBytes.Length + 1)) + 1 + 10 + 10);
                foreach (byte b in nameBytes)
                {
                    buffer[index++] = b;
                }
                buffer[index++] = 0;
                foreach (byte b in descriptionBytes)
                {
                    buffer[index++] = b;
                }
                buffer[index++] = 0;
                buffer[index++] = direction;
                // Copies at most 10 bytes of LeftDown, and RightDown below is handled the same
                // way. Index moves only by the bytes actually copied, so a shorter value moves
                // later fields forward, and the unwritten tail of the buffer stays zero.
                int copied = 0;
                foreach (byte b in leftDownBytes)
                {
                    buffer[index++] = b;
                    copied++;
                    if (copied == 10)
                    {
                        break;
                    }
                }
                copied = 0;
                foreach (byte b in rightDownBytes)
                {
                    buffer[index++] = b;
                    copied++;
                    if (copied == 10)
                    {
                        break;
                    }
                }
                // Ends with the same tail as the multi-item layout: the sublocation and a two-byte
                // count, high byte first.
                buffer[index++] = item.SubLocation;
                buffer[index++] = (byte) (item.Count / 0x100);
                buffer[index++] = (byte) (item.Count % 0x100);
            }
            else if (this.DeviceType == Ptl900UType.S26)
            {
                // S26 uses the S1/S2 record but with a four-byte BigCount, so each item reserves 5
                // tail bytes instead of 3.
                Ptl900U.MaxDescriptionLength = 60;
                int textLength = 0;
                foreach (Display900UItem item in this.Items)
                {
                    textLength += Ptl900U.SurfaceTextEncoding.GetByteCount(item.Name) + 1;
                    textLength += Ptl900U.SurfaceTextEncoding.GetByteCount(item.Description) + 1;
                    textLength++;
                    textLength += 2;
                    textLength += 4;
                }
                // With 2 items and a textLength of 26, the frame is 10 + 1 + 10 + 26 = 47 bytes.
                buffer = new byte[(10 + ((this.Items.Count == 1) ? this.Items.Count : (this.Items.Count - 1))) + (5 * this.Items.Count) + textLength];
                buffer[0] = 0x10;
                buffer[1] = 0;
                buffer[2] = (byte) this.SurfaceBackground;
                buffer[3] = 0;
                buffer[4] = 1;
                buffer[5] = (byte) (buffer.Length - 6);
                // This byte is 3 for the P31 group, 4 for S3, 6 here and 7 for S36.
                buffer[6] = 6;
                buffer[7] = this.LightMode.ToByte();
                buffer[8] = (byte) ((this.Page * 0x10) + this.Items.Count);
                buffer[9] = this.Option;
                int index = 10;
                for (int m = 0; m < this.Items.Count; m++)
                {
                    Display900UItem item = this.Items[m];
                    byte[] nameBytes = Ptl900U.SurfaceTextEncoding.GetBytes(item.Name);
                    byte[] descriptionBytes = Ptl900U.SurfaceTextEncoding.GetBytes(item.Description);
                    byte direction = (byte) item.Direction;
                    byte[] unitBytes = Ptl900U.SurfaceTextEncoding.GetBytes(item.Unit);
                    byte[] longSubLocationBytes = Encoding.ASCII.GetBytes(item.LongSubLocation);
                    if ((this.Items.Count == 1) || (m < (this.Items.Count - 1)))
                    {
                        buffer[index++] = (byte) (((nameBytes.Length + 1) + (descriptionBytes.Length + 1)) + 1 + 2 + 4);
                    }
                    foreach (byte b in nameBytes)
                    {
                        buffer[index++] = b;
                    }
                    buffer[index++] = 0;
                    foreach (byte b in descriptionBytes)
                    {
                        buffer[index++] = b;
                    }
                    buffer[index++] = 0;
                    buffer[index++] = direction;
                    foreach (byte b in unitBytes)
                    {
                        buffer[index++] = b;
                    }
                    foreach (byte b in longSubLocationBytes)
                    {
                        buffer[index++] = b;
                    }
                    buffer[index++] = item.SubLocation;
                    // Writes the first four bytes from BitConverter in reverse order. On a
                    // little-endian host, this sends BigCount most significant byte first, so
                    // 0x00012345 goes out as 00 01 23 45.
                    byte[] countBytes = BitConverter.GetBytes(item.BigCount);
                    buffer[index++] = countBytes[3];
                    buffer[index++] = countBytes[2];
                    buffer[index++] = countBytes[1];
                    buffer[index++] = countBytes[0];
                }
            }
            else if (this.DeviceType == Ptl900UType.S36)
            {
                // S36 is the S3 layout, but it ends with the four-byte BigCount instead of a
                // two-byte Count.
                Ptl900U.MaxDescriptionLength = 112;
                int textLength = 0;
                Display900UItem item = this.Items[0];
                textLength += Ptl900U.SurfaceTextEncoding.GetByteCount(item.Name) + 1;
                textLength += Ptl900U.SurfaceTextEncoding.GetByteCount(item.Description) + 1;
                textLength++;
                textLength += 10;
                textLength += 10;
                buffer = new byte[(10 + ((this.Items.Count == 1) ? this.Items.Count : (this.Items.Count - 1))) + (5 * this.Items.Count) + textLength];
                buffer[0] = 0x10;
                buffer[1] = 0;
                buffer[2] = (byte) this.SurfaceBackground;
                buffer[3] = 0;
                buffer[4] = 1;
                buffer[5] = (byte) (buffer.Length - 6);
                buffer[6] = 7;
                buffer[7] = this.LightMode.ToByte();
                buffer[8] = (byte) ((this.Page * 0x10) + this.Items.Count);
                buffer[9] = this.Option;
                int index = 10;
                byte[] nameBytes = Ptl900U.SurfaceTextEncoding.GetBytes(item.Name);
                byte[] descriptionBytes = Ptl900U.SurfaceTextEncoding.GetBytes(item.Description);
                byte direction = (byte) item.Direction;
                byte[] leftDownBytes = Ptl900U.SurfaceTextEncoding.GetBytes(item.LeftDown);
                byte[] rightDownBytes = Ptl900U.SurfaceTextEncoding.GetBytes(item.RightDown);
                buffer[index++] = (byte) (((nameBytes.Length + 1) + (descriptionBytes.Length + 1)) + 1 + 10 + 10);
                foreach (byte b in nameBytes)
                {
                    buffer[index++] = b;
                }
                buffer[index++] = 0;
                foreach (byte b in descriptionBytes)
                {
                    buffer[index++] = b;
                }
                buffer[index++] = 0;
                buffer[index++] = direction;
                int copied = 0;
                foreach (byte b in leftDownBytes)
                {
                    buffer[index++] = b;
                    copied++;
                    if (copied == 10)
                    {
                        break;
                    }
                }
                copied = 0;
                foreach (byte b in rightDownBytes)
                {
                    buffer[index++] = b;
                    copied++;
                    if (copied == 10)
                    {
                        break;
                    }
                }
                buffer[index++] = item.SubLocation;
                byte[] countBytes = BitConverter.GetBytes(item.BigCount);
                buffer[index++] = countBytes[3];
                buffer[index++] = countBytes[2];
                buffer[index++] = countBytes[1];
                buffer[index++] = countBytes[0];
            }
            else if ((this.DeviceType == Ptl900UType.P06) || (this.DeviceType == Ptl900UType.P05))
            {
                // The frame is sized for MaxDeviceStoredItemsCount slots of 5 bytes each, whatever
                // Items.Count is. Slots after the last item stay zero, and the length byte is a
                // fixed 11.
                buffer = new byte[10 + (5 * Ptl900U.MaxDeviceStoredItemsCount)];
                buffer[0] = 0x10;
                buffer[1] = 0;
                buffer[2] = 0;
                buffer[3] = 0;
                buffer[4] = 0;
                buffer[5] = 11;
                buffer[6] = 3;
                buffer[7] = this.LightMode.ToByte();
                buffer[8] = (byte) ((this.Page * 0x10) + this.Items.Count);
                buffer[9] = this.Option;
                int index = 10;
                for (int j = 0; j < this.Items.Count; j++)
                {
                    Display900UItem item = this.Items[j];
                    buffer[index++] = item.SubLocation;
                    byte[] bytes = BitConverter.GetBytes(item.BigCount);
                    buffer[index++] = bytes[3];
                    buffer[index++] = bytes[2];
                    buffer[index++] = bytes[1];
                    buffer[index++] = bytes[0];
                }
            }
            else
            {
                // The fallback layout is fixed at MaxDeviceStoredItemsCount slots of 3 bytes each,
                // and unused slots are left zero. Byte 5 is derived from the slot count, not from
                // Items.Count.
                buffer = new byte[10 + (3 * Ptl900U.MaxDeviceStoredItemsCount)];
                buffer[0] = 0x10;
                buffer[1] = 0;
                buffer[2] = 0;
                buffer[3] = 0;
                buffer[4] = 0;
                buffer[5] = (byte) (4 + (3 * Ptl900U.MaxDeviceStoredItemsCount));
                buffer[6] = 3;
                buffer[7] = this.LightMode.ToByte();
                buffer[8] = (byte) ((this.Page * 0x10) + this.Items.Count);
                buffer[9] = this.Option;
                int index = 10;
                for (int n = 0; n < this.Items.Count; n++)
                {
                    Display900UItem item = this.Items[n];
                    buffer[index++] = item.SubLocation;
                    buffer[index++] = (byte) (item.Count / 0x100);
                    // The count is split into a high byte and then a low byte, as in the other
                    // two-byte layouts.
                    buffer[index++] = (byte) (item.Count % 0x100);
                }
            }
            return buffer;
        }
    }
}
