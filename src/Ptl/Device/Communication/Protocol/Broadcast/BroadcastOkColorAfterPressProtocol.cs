/*
 * Writes an F1OkColorAfterPress to register F1, using the enum's numeric value as the two value
 * bytes.
 */
using System;
using Ptl.Device.Communication.Command;

namespace Ptl.Device.Communication.Protocol.Broadcast
{
    /// <summary>
    /// F1 按下后 OK 键颜色：06 00 F1 00 color。
    /// </summary>
    [Serializable]
    internal class BroadcastOkColorAfterPressProtocol : BroadcastSettingProtocol
    {
        public BroadcastOkColorAfterPressProtocol()
            : base(0xF1)
        {
        }

        public void SetOkColorAfterPress(F1OkColorAfterPress value)
        {
            this.Value = (ushort)value;
        }
    }
}
