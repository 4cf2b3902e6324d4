/*
 * Builds a fixed seven-byte unicast frame from a button number and a light mode, and hands any
 * reply back unchanged as raw bytes. Both properties start with defaults, so ToSendData works
 * without setting either.
 */
using Ptl.Device.Communication.Command;

namespace AndonKitProtocols
{
    /// <summary>
    /// 点亮某个灯/灭 协议
    /// </summary>
    internal class AndonKitProtocol : Ptl.Device.Communication.Protocol.Unicast.IUnicastProtocol<byte[]>
    {
        #region Ptl.Device.Communication.Protocol.Unicast.IUnicastProtocol 成员

        private Ptl.Device.AndonKitButtonNumber m_AndonKitButtonNumber = Ptl.Device.AndonKitButtonNumber.One;

        public Ptl.Device.AndonKitButtonNumber ButtonNumber
        {
            set
            {
                m_AndonKitButtonNumber = value;
            }
            get
            {
                return m_AndonKitButtonNumber;
            }
        }

        private LightMode m_LightMode = LightMode.Default;

        public LightMode LightMode
        {
            set
            {
                // A null mode is replaced by the default rather than stored, so ToSendData always
                // has an object to call ToByte on.
                if (value == null)
                {
                    value = Ptl.Device.Communication.Command.LightMode.Default;
                }

                m_LightMode = value;
            }
            get
            {
                return m_LightMode;
            }
        }

        public byte[] FromReceivedData(byte[] receivedData)
        {
            return receivedData;
        }

        public byte[] ToSendData()
        {
            // The button enum is cast straight to its byte value, and the mode becomes a single
            // byte. The remaining bytes are fixed.
            return new byte[] { 0x10, 0x01, (byte)this.ButtonNumber, this.LightMode.ToByte(), 0x40, 0x00, 0x00 };
        }

        #endregion
    }
}
