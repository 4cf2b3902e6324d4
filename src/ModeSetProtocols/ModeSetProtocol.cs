/*
 * Sends a mode byte in the five-byte frame 03 03 mode 00 0C, and returns the reply array as an
 * object. It differs from the mode select frame only in the second byte.
 */
namespace ModeSetProtocols
{
    /// <summary>
    /// 写入给电脑显示的端口号 协议
    /// </summary>
    internal class ModeSetProtocol : Ptl.Device.Communication.Protocol.Unicast.IUnicastProtocol<object>
    {
        private byte m_ByteOutput = 0x01;

        public byte Mode
        {
            set
            {
                // Values outside 1 to 5 are dropped silently. The mode stays at the last valid
                // value, or at the initial 1.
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

        #region Ptl.Device.Communication.Protocol.Unicast.IUnicastProtocol 成员

        public object FromReceivedData(byte[] receivedData)
        {
            return receivedData;
        }

        public byte[] ToSendData()
        {
            return new byte[] { 0x03, 0x03, this.Mode, 0x00, 0x0C };
        }

        #endregion
    }
}
