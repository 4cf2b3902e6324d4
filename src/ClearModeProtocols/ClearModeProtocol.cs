/*
 * Packs a clear mode into a five-byte unicast message, with the mode's enum value as the third
 * byte.
 */
namespace ClearModeProtocols
{
    using System;
    using Ptl.Device.Communication.Command;
    using Ptl.Device.Communication.Protocol;
    using Ptl.Device.Communication.Protocol.Unicast;

    [Serializable]
    internal class ClearModeProtocol : IUnicastProtocol, IProtocol
    {
        private Clear600UMode mode;

        public Clear600UMode Mode
        {
            get
            {
                return this.mode;
            }
            set
            {
                this.mode = value;
            }
        }

        public byte[] ToSendData()
        {
            // The cast keeps only the low eight bits of the enum value. A mode that is never set
            // sends the enum's zero value.
            return new byte[] { 6, 0, (byte) this.Mode, 0, 0 };
        }
    }
}
