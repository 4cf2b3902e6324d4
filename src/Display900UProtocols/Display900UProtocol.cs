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

    /// <summary>
    /// Builds the item display frame for the 900U family. The layout depends on the device type,
    /// and the shared static Ptl900U.MaxDescriptionLength is set as a side effect.
    /// </summary>
    [Serializable]
    internal class Display900UProtocol : IUnicastProtocol, IProtocol
    {
        private Ptl900UType deviceType;
        private LightMode lightMode = LightMode.Default;
        private readonly Collection<Display900UItem> items = new Collection<Display900UItem>();
        private SoundMode soundMode;
        private SurfaceBackground surfaceBackground;
        private byte page;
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
            // The frame must carry 1 to MaxDeviceStoredItemsCount items, and no item may be null.
            // All of this is checked before anything is built.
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
            if ((this.DeviceType == Ptl900UType.P31) || (this.DeviceType == Ptl900UType.P32) || (this.DeviceType == Ptl900UType.P33) || (this.DeviceType == Ptl900UType.P34) || (this.DeviceType == Ptl900UType.P35) || (this.DeviceType == Ptl900UType.H424) || (this.DeviceType == Ptl900UType.S1) || (this.DeviceType == Ptl900UType.S2))
            {
                // This writes a static value, so it changes the limit for every caller. The last
                // frame built decides it.
                Ptl900U.MaxDescriptionLength = 60;
                int num3 = 0;
                foreach (Display900UItem item in this.Items)
                {
                    if ((this.DeviceType == Ptl900UType.S1) || (this.DeviceType == Ptl900UType.S2))
                    {
                        num3 += Ptl900U.SurfaceTextEncoding.GetByteCount(item.Name) + 1;
                        num3 += Ptl900U.SurfaceTextEncoding.GetByteCount(item.Description) + 1;
                        num3++;
                        // The 2 and 4 are fixed byte counts reserved for Unit and LongSubLocation.
                        // The encoded strings are not measured, so longer values overflow the
                        // buffer and shorter ones leave trailing zeros.
                        num3 += 2;
                        num3 += 4;
                    }
                    else
                    {
                        num3 += item.BatchCode.Length;
                    }
                }
                // The count term is one per-item length byte, except that the last item gets none
                // when there are several items. The 3 per item covers the sublocation and two
                // count bytes. Example: 2 items with num3 = 8 give 10 + 1 + 6 + 8 = 25 bytes.
                buffer = new byte[(10 + ((this.Items.Count == 1) ? this.Items.Count : (this.Items.Count - 1))) + (3 * this.Items.Count) + num3];
                buffer[0] = 0x10;
                buffer[1] = 0;
                buffer[2] = (byte) this.SurfaceBackground;
                buffer[3] = 0;
                buffer[4] = 1;
                buffer[5] = (byte) (buffer.Length - 6);
                buffer[6] = 3;
                buffer[7] = this.LightMode.ToByte();
                // Page goes in the high nibble and the item count in the low nibble. This only
                // holds while the count is below 16 and Page is below 16.
                buffer[8] = (byte) ((this.Page * 0x10) + this.Items.Count);
                buffer[9] = this.Option;
                int num4 = 10;
                for (int i = 0; i < this.Items.Count; i++)
                {
                    Display900UItem item2 = this.Items[i];
                    if ((this.DeviceType == Ptl900UType.S1) || (this.DeviceType == Ptl900UType.S2))
                    {
                        byte[] buffer2 = Ptl900U.SurfaceTextEncoding.GetBytes(item2.Name);
                        byte[] buffer3 = Ptl900U.SurfaceTextEncoding.GetBytes(item2.Description);
                        byte num8 = (byte) item2.Direction;
                        byte[] buffer4 = Ptl900U.SurfaceTextEncoding.GetBytes(item2.Unit);
                        byte[] buffer5 = Encoding.ASCII.GetBytes(item2.LongSubLocation);
                        // The per-item length byte is written for every item except the last,
                        // unless there is only one item. This must stay in step with the
                        // allocation above.
                        if ((this.Items.Count == 1) || (i < (this.Items.Count - 1)))
                        {
                            // The length byte counts the item's text fields only, not its
                            // sublocation or count bytes.
                            buffer[num4++] = (byte) (((buffer2.Length + 1) + (buffer3.Length + 1)) + 1 + 2 + 4);
                        }
                        foreach (byte num9 in buffer2)
                        {
                            buffer[num4++] = num9;
                        }
                        buffer[num4++] = 0;
                        foreach (byte num10 in buffer3)
                        {
                            buffer[num4++] = num10;
                        }
                        buffer[num4++] = 0;
                        buffer[num4++] = num8;
                        foreach (byte num11 in buffer4)
                        {
                            buffer[num4++] = num11;
                        }
                        foreach (byte num12 in buffer5)
                        {
                            buffer[num4++] = num12;
                        }
                    }
                    else
                    {
                        if ((this.Items.Count == 1) || (i < (this.Items.Count - 1)))
                        {
                            buffer[num4++] = (byte) item2.BatchCode.Length;
                        }
                        for (int k = 0; k < item2.BatchCode.Length; k++)
                        {
                            buffer[num4++] = (byte) item2.BatchCode[k];
                        }
                    }
                    buffer[num4++] = item2.SubLocation;
                    // Count is written big-endian in two bytes, so values above 65535 lose their
                    // high bits.
                    buffer[num4++] = (byte) (item2.Count / 0x100);
                    buffer[num4++] = (byte) (item2.Count % 0x100);
                }
            }
            else if (this.DeviceType == Ptl900UType.S3)
            {
                Ptl900U.MaxDescriptionLength = 112;
                int num5 = 0;
                // S3 shows only the first item. Other items still add 3 bytes each and a length
                // byte to the buffer size, and the Page/count byte still reports all of them.
                Display900UItem item3 = this.Items[0];
                num5 += Ptl900U.SurfaceTextEncoding.GetByteCount(item3.Name) + 1;
                num5 += Ptl900U.SurfaceTextEncoding.GetByteCount(item3.Description) + 1;
                num5++;
                // LeftDown and RightDown each take at most 10 bytes, cut off by the loops below.
                // If either is shorter, the rest of its slot stays zero.
                num5 += 10;
                num5 += 10;
                buffer = new byte[(10 + ((this.Items.Count == 1) ? this.Items.Count : (this.Items.Count - 1))) + (3 * this.Items.Count) + num5];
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
                int num6 = 10;
                byte[] buffer6 = Ptl900U.SurfaceTextEncoding.GetBytes(item3.Name);
                byte[] buffer7 = Ptl900U.SurfaceTextEncoding.GetBytes(item3.Description);
                byte num13 = (byte) item3.Direction;
                byte[] buffer8 = Ptl900U.SurfaceTextEncoding.GetBytes(item3.LeftDown);
                byte[] buffer9 = Ptl900U.SurfaceTextEncoding.GetBytes(item3.RightDown);
                buffer[num6++] = (byte) (((buffer6.Length + 1) + (buffer7.Length + 1)) + 1 + 10 + 10);
                foreach (byte num14 in buffer6)
                {
                    buffer[num6++] = num14;
                }
                buffer[num6++] = 0;
                foreach (byte num15 in buffer7)
                {
                    buffer[num6++] = num15;
                }
                buffer[num6++] = 0;
                buffer[num6++] = num13;
                int num17 = 0;
                foreach (byte num18 in buffer8)
                {
                    buffer[num6++] = num18;
                    num17++;
                    if (num17 == 10)
                    {
                        break;
                    }
                }
                num17 = 0;
                foreach (byte num19 in buffer9)
                {
                    buffer[num6++] = num19;
                    num17++;
                    if (num17 == 10)
                    {
                        break;
                    }
                }
                buffer[num6++] = item3.SubLocation;
                buffer[num6++] = (byte) (item3.Count / 0x100);
                buffer[num6++] = (byte) (item3.Count % 0x100);
            }
            else if (this.DeviceType == Ptl900UType.S26)
            {
                Ptl900U.MaxDescriptionLength = 60;
                int num7 = 0;
                foreach (Display900UItem item5 in this.Items)
                {
                    num7 += Ptl900U.SurfaceTextEncoding.GetByteCount(item5.Name) + 1;
                    num7 += Ptl900U.SurfaceTextEncoding.GetByteCount(item5.Description) + 1;
                    num7++;
                    num7 += 2;
                    num7 += 4;
                }
                // S26 uses 5 bytes per item because the count is a 4-byte BigCount.
                buffer = new byte[(10 + ((this.Items.Count == 1) ? this.Items.Count : (this.Items.Count - 1))) + (5 * this.Items.Count) + num7];
                buffer[0] = 0x10;
                buffer[1] = 0;
                buffer[2] = (byte) this.SurfaceBackground;
                buffer[3] = 0;
                buffer[4] = 1;
                buffer[5] = (byte) (buffer.Length - 6);
                buffer[6] = 6;
                buffer[7] = this.LightMode.ToByte();
                buffer[8] = (byte) ((this.Page * 0x10) + this.Items.Count);
                buffer[9] = this.Option;
                int num20 = 10;
                for (int m = 0; m < this.Items.Count; m++)
                {
                    Display900UItem item6 = this.Items[m];
                    byte[] buffer13 = Ptl900U.SurfaceTextEncoding.GetBytes(item6.Name);
                    byte[] buffer14 = Ptl900U.SurfaceTextEncoding.GetBytes(item6.Description);
                    byte num22 = (byte) item6.Direction;
                    byte[] buffer15 = Ptl900U.SurfaceTextEncoding.GetBytes(item6.Unit);
                    byte[] buffer16 = Encoding.ASCII.GetBytes(item6.LongSubLocation);
                    if ((this.Items.Count == 1) || (m < (this.Items.Count - 1)))
                    {
                        buffer[num20++] = (byte) (((buffer13.Length + 1) + (buffer14.Length + 1)) + 1 + 2 + 4);
                    }
                    foreach (byte num23 in buffer13)
                    {
                        buffer[num20++] = num23;
                    }
                    buffer[num20++] = 0;
                    foreach (byte num24 in buffer14)
                    {
                        buffer[num20++] = num24;
                    }
                    buffer[num20++] = 0;
                    buffer[num20++] = num22;
                    foreach (byte num25 in buffer15)
                    {
                        buffer[num20++] = num25;
                    }
                    foreach (byte num26 in buffer16)
                    {
                        buffer[num20++] = num26;
                    }
                    buffer[num20++] = item6.SubLocation;
                    // BitConverter follows machine byte order. The reverse-index copy yields
                    // big-endian bytes on little-endian hosts.
                    byte[] buffer19 = BitConverter.GetBytes(item6.BigCount);
                    buffer[num20++] = buffer19[3];
                    buffer[num20++] = buffer19[2];
                    buffer[num20++] = buffer19[1];
                    buffer[num20++] = buffer19[0];
                }
            }
            else if (this.DeviceType == Ptl900UType.S36)
            {
                Ptl900U.MaxDescriptionLength = 112;
                int num16 = 0;
                Display900UItem item8 = this.Items[0];
                num16 += Ptl900U.SurfaceTextEncoding.GetByteCount(item8.Name) + 1;
                num16 += Ptl900U.SurfaceTextEncoding.GetByteCount(item8.Description) + 1;
                num16++;
                num16 += 10;
                num16 += 10;
                buffer = new byte[(10 + ((this.Items.Count == 1) ? this.Items.Count : (this.Items.Count - 1))) + (5 * this.Items.Count) + num16];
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
                int num27 = 10;
                byte[] buffer20 = Ptl900U.SurfaceTextEncoding.GetBytes(item8.Name);
                byte[] buffer21 = Ptl900U.SurfaceTextEncoding.GetBytes(item8.Description);
                byte num28 = (byte) item8.Direction;
                byte[] buffer22 = Ptl900U.SurfaceTextEncoding.GetBytes(item8.LeftDown);
                byte[] buffer23 = Ptl900U.SurfaceTextEncoding.GetBytes(item8.RightDown);
                buffer[num27++] = (byte) (((buffer20.Length + 1) + (buffer21.Length + 1)) + 1 + 10 + 10);
                foreach (byte num29 in buffer20)
                {
                    buffer[num27++] = num29;
                }
                buffer[num27++] = 0;
                foreach (byte num30 in buffer21)
                {
                    buffer[num27++] = num30;
                }
                buffer[num27++] = 0;
                buffer[num27++] = num28;
                int num31 = 0;
                foreach (byte num32 in buffer22)
                {
                    buffer[num27++] = num32;
                    num31++;
                    if (num31 == 10)
                    {
                        break;
                    }
                }
                num31 = 0;
                foreach (byte num33 in buffer23)
                {
                    buffer[num27++] = num33;
                    num31++;
                    if (num31 == 10)
                    {
                        break;
                    }
                }
                buffer[num27++] = item8.SubLocation;
                byte[] buffer26 = BitConverter.GetBytes(item8.BigCount);
                buffer[num27++] = buffer26[3];
                buffer[num27++] = buffer26[2];
                buffer[num27++] = buffer26[1];
                buffer[num27++] = buffer26[0];
            }
            else if ((this.DeviceType == Ptl900UType.P06) || (this.DeviceType == Ptl900UType.P05))
            {
                // P05 and P06 frames always have room for the maximum item count. Unused slots
                // stay zero and the length byte is fixed at 11.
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
                int num2 = 10;
                for (int j = 0; j < this.Items.Count; j++)
                {
                    Display900UItem item4 = this.Items[j];
                    buffer[num2++] = item4.SubLocation;
                    byte[] bytes = BitConverter.GetBytes(item4.BigCount);
                    buffer[num2++] = bytes[3];
                    buffer[num2++] = bytes[2];
                    buffer[num2++] = bytes[1];
                    buffer[num2++] = bytes[0];
                }
            }
            else
            {
                // The frame is sized for the maximum stored item count. Example: a maximum of 4
                // gives 10 + 12 = 22 bytes with a length byte of 16.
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
                int num = 10;
                for (int n = 0; n < this.Items.Count; n++)
                {
                    Display900UItem item7 = this.Items[n];
                    buffer[num++] = item7.SubLocation;
                    buffer[num++] = (byte) (item7.Count / 0x100);
                    buffer[num++] = (byte) (item7.Count % 0x100);
                }
            }
            return buffer;
        }
    }
}
