/*
 * Sends the F8 register setting, whose low two bits enable the buzzer and the OK key.
 */
using System;
using Ptl.Device.Communication.Command;

namespace Ptl.Device.Communication.Protocol.Broadcast
{
    /// <summary>
    /// F8 蜂鸣器和 OK 键可用性：06 00 F8 00 flags。
    /// </summary>
    [Serializable]
    internal class BroadcastBeepOkButtonProtocol : BroadcastSettingProtocol
    {
        public BroadcastBeepOkButtonProtocol()
            : base(0xF8)
        {
        }

        public void SetBeepAndOkButtonUsability(F8BeepAndOkButtonUsability value)
        {
            // Example: both enabled gives 0x03, which produces the frame 06 00 F8 00 03. A null
            // value throws NullReferenceException.
            this.Value = value.ToByte();
        }
    }
}
