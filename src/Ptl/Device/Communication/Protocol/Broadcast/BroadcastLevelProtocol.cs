/*
 * Writes a single byte to register F6. It occupies the low value byte, and the high byte is 00.
 */
using System;
using Ptl.Device.Communication.Command;

namespace Ptl.Device.Communication.Protocol.Broadcast
{
    /// <summary>
    /// F6 触摸灵敏度：06 00 F6 00 level。
    /// </summary>
    [Serializable]
    internal class BroadcastLevelProtocol : BroadcastSettingProtocol
    {
        public BroadcastLevelProtocol()
            : base(0xF6)
        {
        }

        public void SetLevel(byte value)
        {
            this.Value = value;
        }
    }
}
