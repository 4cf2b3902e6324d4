/*
 * Holds one byte that becomes the last byte of a fixed five-byte request frame; the class has no
 * reply parsing.
 */
using System;
using Ptl.Device.Communication.Protocol.XGateProtocols;

namespace XGateByteProtocols
{
    /// <summary>
    /// 读输出端口状态协议
    /// </summary>
    [Serializable]
    internal class ByteValueProtocol : IXGateProtocol
    {
        public byte Value { get; set; }

        public byte[] ToSendData()
        {
            return new byte[] {0x06, 0x00, 0x04, 0x00, Value};
        }
    }
}
