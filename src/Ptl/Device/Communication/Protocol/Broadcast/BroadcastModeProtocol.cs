using System;
using Ptl.Device.Communication.Command;

namespace Ptl.Device.Communication.Protocol.Broadcast
{
    /// <summary>
    /// 广播模式（也用作 HRD 长度），与单播 ModeSetProtocol 同一帧：06 00 B1 00 value。
    /// </summary>
    [Serializable]
    internal class BroadcastModeProtocol : BroadcastSettingProtocol
    {
        public BroadcastModeProtocol()
            : base(0xB1)
        {
        }

        public void SetMode(byte value)
        {
            this.Value = value;
        }
    }
}
