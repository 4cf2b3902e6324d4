/*
 * Holds a brightness byte and packs it as the last byte of a five-byte unicast message.
 */
namespace BrightnessProtocols
{
    using System;
    using Ptl.Device.Communication.Protocol;
    using Ptl.Device.Communication.Protocol.Unicast;

    [Serializable]
    internal class BrightnessProtocol : IUnicastProtocol, IProtocol
    {
        /// <summary>
        /// Starts at 1, so an instance whose brightness is never set still sends 1, not 0.
        /// </summary>
        private byte brightness = 1;

        public byte Brightness
        {
            get
            {
                return this.brightness;
            }
            set
            {
                this.brightness = value;
            }
        }

        public byte[] ToSendData()
        {
            return new byte[] { 6, 0, 0x30, 0, this.Brightness };
        }
    }
}
