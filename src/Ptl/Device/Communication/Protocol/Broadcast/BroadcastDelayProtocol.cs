/*
 * Writes a duration to register F2 as a 16-bit big-endian value.
 */
using System;
using Ptl.Device.Communication.Command;

namespace Ptl.Device.Communication.Protocol.Broadcast
{
    /// <summary>
    /// F2 进度条时长（毫秒）：06 00 F2 msHi msLo。
    /// </summary>
    [Serializable]
    internal class BroadcastDelayProtocol : BroadcastSettingProtocol
    {
        public BroadcastDelayProtocol()
            : base(0xF2)
        {
        }

        public void SetDelay(int value)
        {
            // Inputs are clamped to 0..65535. Example: 1500 becomes 05 DC, 70000 becomes FF FF,
            // and -5 becomes 00 00.
            this.Value = (ushort)Math.Max(0, Math.Min(ushort.MaxValue, value));
        }
    }
}
