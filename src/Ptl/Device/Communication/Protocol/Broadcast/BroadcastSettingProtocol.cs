/*
 * Base class for single-register broadcast settings. Each subclass fixes the register and sets
 * Value through its own typed setter.
 */
using System;

namespace Ptl.Device.Communication.Protocol.Broadcast
{
    /// <summary>
    /// 广播写寄存器：06 00 register valueHi valueLo。
    /// </summary>
    [Serializable]
    internal abstract class BroadcastSettingProtocol : IBroadcastProtocol
    {
        private readonly byte register;

        protected BroadcastSettingProtocol(byte register)
        {
            this.register = register;
        }

        protected ushort Value { get; set; }

        public byte[] ToSendData()
        {
            // Value is sent high byte first. Value starts at 0, so a setter that is never called
            // sends 00 00.
            return new byte[] { 0x06, 0x00, this.register, (byte)(this.Value >> 8), (byte)this.Value };
        }
    }
}
