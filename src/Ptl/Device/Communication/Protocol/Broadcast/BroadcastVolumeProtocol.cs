/*
 * Writes a single byte to register F7. It goes into the low value byte, and the high byte stays
 * 00.
 */
using System;
using Ptl.Device.Communication.Command;

namespace Ptl.Device.Communication.Protocol.Broadcast
{
    /// <summary>
    /// F7 红外距离灵敏度：06 00 F7 00 volume。
    /// </summary>
    [Serializable]
    internal class BroadcastVolumeProtocol : BroadcastSettingProtocol
    {
        public BroadcastVolumeProtocol()
            : base(0xF7)
        {
        }

        public void SetVolume(byte value)
        {
            this.Value = value;
        }
    }
}
