/*
 * Sends a mode byte in the fixed five-byte frame 03 01 mode 00 0C, and returns the reply array as
 * an object.
 */
namespace ModeSelectProtocols
{
    /// <summary>
    /// 写入给电脑显示的端口号 协议
    /// </summary>
    internal class ModeSelectProtocol : Ptl.Device.Communication.Protocol.Unicast.IUnicastProtocol<object>
    {
        #region Ptl.Device.Communication.Protocol.Unicast.IUnicastProtocol 成员

        public object FromReceivedData(byte[] receivedData)
        {
            return receivedData;
        }

        private byte m_ByteOutput = 0x01;

        public byte Mode
        {
            set
            {
                // Only values 1 to 5 are stored. Any other value is ignored without error, so
                // setting 6 keeps the previous mode, which starts at 1.
                if (value > 0x00 && value < 0x06)
                {
                    m_ByteOutput = value;
                }
            }
            get
            {
                return m_ByteOutput;
            }
        }

        public byte[] ToSendData()
        {
            return new byte[] { 0x03, 0x01, this.Mode, 0x00, 0x0C };
        }

        #endregion
    }
}
