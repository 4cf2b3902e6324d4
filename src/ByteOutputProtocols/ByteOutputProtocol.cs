/*
 * Builds an outgoing frame carrying one stored byte and hands received data back untouched,
 * implementing a unicast protocol over byte arrays.
 */
namespace ByteOutputProtocols
{
    internal class ByteOutputProtocol : Ptl.Device.Communication.Protocol.Unicast.IUnicastProtocol<byte[]>
    {
        private byte ByteOutput
        {
            set
            {
                m_ByteOutput = value;
            }
            get
            {
                return m_ByteOutput;
            }
        }

        private byte m_ByteOutput;

        /// <summary>
        /// The byte is stored once here and read by each later ToSendData call.
        /// </summary>
        public ByteOutputProtocol(byte p)
        {
            this.ByteOutput = p;
        }

        #region Ptl.Device.Communication.Protocol.Unicast.IUnicastProtocol 成员

        /// <summary>
        /// Returns the same array reference, with no parsing or length check.
        /// </summary>
        public byte[] FromReceivedData(byte[] receivedData)
        {
            return receivedData;
        }

        /// <summary>
        /// A new array is created on each call, so callers may alter it freely.
        /// </summary>
        public byte[] ToSendData()
        {
            // The single configurable value sits at byte 4 of a fixed 7-byte frame.
            return new byte[] { 0x10, 0x04, 0x00, 0x00, this.ByteOutput, 0x00, 0x00 };
        }

        #endregion
    }
}
