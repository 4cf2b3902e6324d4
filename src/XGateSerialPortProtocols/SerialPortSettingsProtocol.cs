/*
 * Sends a fixed five-byte query and decodes serial port settings from seven reply bytes starting
 * at offset 5.
 */
using System;
using System.IO.Ports;
using Ptl.Device.Communication.Protocol.XGateProtocols;
using Ptl.Device.Communication.XGateSettings;

namespace XGateSerialPortProtocols
{
    /// <summary>
    /// 读COM参数协议
    /// </summary>
    [Serializable]
    internal class SerialPortSettingsProtocol : IXGateProtocol<SerialPortSettings>
    {
        public byte[] ToSendData()
        {
            byte[] r = {0x03, 0x00, 0x01, 0x00, 0x00};
            return r;
        }

        public SerialPortSettings FromReceivedData(byte[] p)
        {
            if (p == null)
            {
                throw new ArgumentNullException("p");
            }
            return new SerialPortSettings
                   {
                       BaudRate = p[5]*16777216 + p[6]*65536 + p[7]*256 + p[8],
                       Parity = (Parity) (p[9]),
                       StopBits = (StopBits) p[10],
                       DataBits = p[11]
                   };
        }
    }
}
