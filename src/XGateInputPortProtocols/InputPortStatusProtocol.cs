/*
 * Sends a five-byte request ending in the caller-set byte and maps the reply's sixth byte onto
 * InputPortStatus, or returns null when the reply is too short.
 */
using System;
using Ptl.Device.Communication.Command;
using Ptl.Device.Communication.Protocol.XGateProtocols;

namespace XGateInputPortProtocols
{
    /// <summary>
    /// 读输入端口状态
    /// </summary>
    [Serializable]
    internal class InputPortStatusProtocol : IXGateProtocol<InputPortStatus?>
    {
        public byte Value { get; set; }

        public byte[] ToSendData()
        {
            return new byte[] {0x06, 0x00, 0x02, 0x00, Value};
        }

        public InputPortStatus? FromReceivedData(byte[] p)
        {
            if (p == null)
            {
                throw new ArgumentNullException("p");
            }
            // A length of 6 is enough, because only p[5] is read.
            if (p.Length > 5)
            {
                return (InputPortStatus) p[5];
            }
            else
            {
                return null;
            }
        }
    }
}
