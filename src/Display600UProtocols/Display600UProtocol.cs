/*
 * Serializes the display content, light and sound settings for one 600U device into a single
 * unicast frame. DeviceType chooses the layout. Surface gets a length-prefixed frame holding three
 * zero-terminated strings in Ptl600U.SurfaceTextEncoding and then a picture byte. Every other type
 * gets a row index, light, sound and one byte per text character. The Content and LightMode
 * setters replace null with a default, so ToSendData reads both without null checks.
 */
namespace Display600UProtocols
{
    using System;
    using Ptl.Device;
    using Ptl.Device.Communication.Command;
    using Ptl.Device.Communication.Protocol;
    using Ptl.Device.Communication.Protocol.Unicast;

    [Serializable]
    internal class Display600UProtocol : IUnicastProtocol, IProtocol
    {
        private Ptl600UType deviceType;
        private Display600UContent content = new Display600UContent();
        private LightMode lightMode = LightMode.Default;
        private SoundMode soundMode;

        public Ptl600UType DeviceType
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

        public Display600UContent Content
        {
            get
            {
                return this.content;
            }
            set
            {
                Display600UContent e = value ?? new Display600UContent();
                this.content = e;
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

        public byte[] ToSendData()
        {
            byte[] buffer;
            if (this.DeviceType == Ptl600UType.Surface)
            {
                int textLength = 0;
                // Each of the three strings is counted with its zero terminator. The extra 1 after
                // them is the picture byte. Example: titles of 3, 0 and 5 bytes give textLength = 4 + 1 +
                // 6 + 1 = 12.
                textLength += Ptl600U.SurfaceTextEncoding.GetByteCount(this.Content.Title) + 1;
                textLength += Ptl600U.SurfaceTextEncoding.GetByteCount(this.Content.SubTitle) + 1;
                textLength += Ptl600U.SurfaceTextEncoding.GetByteCount(this.Content.Description) + 1;
                textLength++;
                // Nine header bytes come before the text block, so a textLength of 12 gives a
                // 21-byte frame.
                buffer = new byte[9 + textLength];
                buffer[0] = 0x10;
                buffer[1] = 0;
                buffer[2] = (byte) this.Content.Background;
                buffer[3] = 0;
                buffer[4] = 0x10;
                // Records how many bytes follow the first six: the 21-byte example stores 15. The
                // byte cast wraps for frames longer than 261 bytes.
                buffer[5] = (byte) (buffer.Length - 6);
                buffer[6] = 0x10;
                buffer[7] = this.LightMode.ToByte();
                buffer[8] = (byte) this.SoundMode;
                // Title, subtitle and description are written in that order, each followed by a
                // zero, and then the picture byte. This order and these byte counts must match the
                // textLength sum so that index ends exactly at the buffer's end.
                int index = 9;
                byte[] titleBytes = Ptl600U.SurfaceTextEncoding.GetBytes(this.Content.Title);
                byte[] subTitleBytes = Ptl600U.SurfaceTextEncoding.GetBytes(this.Content.SubTitle);
                byte[] descriptionBytes = Ptl600U.SurfaceTextEncoding.GetBytes(this.Content.Description);
                byte picture = (byte) this.Content.Picture;
                foreach (byte b in titleBytes)
                {
                    buffer[index++] = b;
                }
                buffer[index++] = 0;
                foreach (byte b in subTitleBytes)
                {
                    buffer[index++] = b;
                }
                buffer[index++] = 0;
                foreach (byte b in descriptionBytes)
                {
                    buffer[index++] = b;
                }
                buffer[index++] = 0;
                buffer[index++] = picture;
            }
            else
            {
                // Other types send eight header bytes plus one byte per character. For example,
                // text "12A" gives an 11-byte frame with 3 at index 7.
                buffer = new byte[8 + this.Content.Text.Length];
                buffer[0] = 0x10;
                buffer[1] = 0;
                // RowIndex is sent one higher, so row 0 goes out as 1.
                buffer[2] = (byte) (this.Content.RowIndex + 1);
                buffer[3] = 0;
                buffer[4] = 0;
                buffer[5] = this.LightMode.ToByte();
                buffer[6] = (byte) this.SoundMode;
                buffer[7] = (byte) this.Content.Text.Length;
                for (int i = 0; i < this.Content.Text.Length; i++)
                {
                    // Each UTF-16 char is cast to a byte, which keeps only its low eight bits.
                    buffer[8 + i] = (byte) this.Content.Text[i];
                }
            }
            return buffer;
        }
    }
}
