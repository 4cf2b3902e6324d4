/*
 * Returns a fixed five-byte request with 0xA0 as its third byte; it has no parameters and no reply
 * parsing.
 */
using System;
using Ptl.Device.Communication.Protocol.XGateProtocols;

namespace XGatePlainCommandProtocols
{
    /// <summary>
    /// 读取硬件ID协议
    /// </summary>
    [Serializable]
    internal class PlainCommandProtocol : IXGateProtocol
    {
        public byte[] ToSendData()
        {
            var r = new byte[] { 0x06, 0x00, 0xA0, 0x00, 0x00 };
            return r;
        }
    }
}
