/*
 * Writes both infrared time sensitivities to register F9 in one frame.
 */
using System;
using Ptl.Device.Communication.Command;

namespace Ptl.Device.Communication.Protocol.Broadcast
{
    /// <summary>
    /// F9 红外时间灵敏度：06 00 F9 enter leave。
    /// </summary>
    [Serializable]
    internal class BroadcastInfraredSensitivityProtocol : BroadcastSettingProtocol
    {
        public BroadcastInfraredSensitivityProtocol()
            : base(0xF9)
        {
        }

        public void SetInfraredTimeSensitivities(F9InfraredTimeSensitivities value)
        {
            // Enter goes to the high byte and leave to the low byte. Example: enter 3 and leave 5
            // give 0x0305, so the frame is 06 00 F9 03 05.
            this.Value = (ushort)((value.EnterSensitivity << 8) | value.LeaveSensitivity);
        }
    }
}
