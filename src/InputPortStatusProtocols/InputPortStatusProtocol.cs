using System;
using Ptl.Device.Communication.Command;

namespace InputPortStatusProtocols
{
    /// <summary>
    /// 输入端口状态查询 协议
    /// </summary>
    internal class InputPortStatusProtocol : Ptl.Device.Communication.Protocol.Unicast.IUnicastProtocol<InputPortStatus>
    {
        #region Ptl.Device.Communication.Protocol.Unicast.IUnicastProtocol 成员

        public InputPortStatus FromReceivedData(byte[] receivedData)
        {
            // Unknown byte values and replies of the wrong length are no status: they throw, so the
            // exchange counts as failed instead of reading like a real low input.
            if (receivedData.Length == 5)
            {
                if (receivedData[3] == 0x00)
                {
                    return InputPortStatus.InitiallyLow;
                }
                else if (receivedData[3] == 0xFF)
                {
                    return InputPortStatus.InitiallyHigh;
                }
                else if (receivedData[3] == 0x01)
                {
                    return InputPortStatus.LowToHigh;
                }
                else if (receivedData[3] == 0x02)
                {
                    return InputPortStatus.HighToLow;
                }
            }
            throw new FormatException(BitConverter.ToString(receivedData));
        }

        public byte[] ToSendData()
        {
            return new byte[] { 0x03, 0x04, 0x01, 0x00, 0x0C };
        }

        #endregion
    }
}
