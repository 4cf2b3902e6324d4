/*
 * Writes a single byte to register 0x30. The byte lands in the low position of the frame and the
 * high byte stays 00.
 */
using System;
using Ptl.Device.Communication.Command;

namespace Ptl.Device.Communication.Protocol.Broadcast
{
    /// <summary>
    /// 广播亮度（也用作 EPC 长度），与单播 BrightnessProtocol 同一帧：06 00 30 00 value。
    /// </summary>
    [Serializable]
    internal class BroadcastBrightnessProtocol : BroadcastSettingProtocol
    {
        public BroadcastBrightnessProtocol()
            : base(0x30)
        {
        }

        public void SetBrightness(byte value)
        {
            this.Value = value;
        }
    }
}
