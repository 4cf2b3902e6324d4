/*
 * Sends a fixed five-byte query and reads two delay bytes from the reply: p[5] becomes
 * AfterReceived and p[6] AfterSent.
 */
using System;
using Ptl.Device.Communication.Protocol.XGateProtocols;
using Ptl.Device.Communication.XGateSettings;

namespace XGateFrameDelayProtocols
{
    /// <summary>
    /// 读输出回码延时协议
    /// </summary>
    [Serializable]
    internal class InFrameDelayProtocol : IXGateProtocol<InFrameDelay>
    {
        public byte[] ToSendData()
        {
            byte[] r = {0x03, 0x00, 0x02, 0x00, 0x00};
            return r;
        }

        public InFrameDelay FromReceivedData(byte[] p)
        {
            if (p == null)
            {
                throw new ArgumentNullException("p");
            }
            // A reply shorter than seven bytes throws IndexOutOfRangeException; only null is
            // reported as ArgumentNullException.
            return new InFrameDelay {AfterReceived = p[5], AfterSent = p[6]};
        }
    }
}
