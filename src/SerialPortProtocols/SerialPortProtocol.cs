/*
 * Writes serial port settings as a twelve-byte frame: a fixed five-byte header, the baud rate in
 * four bytes with the high byte first, then parity, stop bits and data bits.
 */
using System;

using Ptl.Device.Communication.XGateSettings;

namespace SerialPortProtocols
{
    /// <summary>
    /// 修改串口设置 协议
    /// </summary>
    [Serializable]
    internal class SerialPortProtocol : Ptl.Device.Communication.Protocol.XGateProtocols.IXGateProtocol
    {
        #region Ptl.Device.Communication.Protocol.XGateProtocols.IXGateProtocol 成员

        private SerialPortSettings m_Param;

        public SerialPortSettings Settings
        {
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value不能为null。");
                }

                m_Param = value;
            }
            get
            {
                return m_Param;
            }
        }

        public byte[] ToSendData()
        {
            // Each division shifts the rate down, and the byte cast keeps its low eight bits. So
            // 115200 (0x0001C200) gives 00 01 C2 00.
            return new byte[] 
            { 0x10, 0x00, 0x01, 0x00, 0x00,
                (byte)(Settings.BaudRate / (256 * 256 * 256) ),
                (byte)(Settings.BaudRate / (256 * 256)),
                (byte)(Settings.BaudRate / 256),
                (byte)(Settings.BaudRate % 256),
                (byte)Settings.Parity,
                (byte)Settings.StopBits,
                Settings.DataBits
            };
        }

        #endregion
    }
}
