/*
 * Writes the chosen F4Display900UCommandType to register F4. Its numeric enum value becomes the
 * value field.
 */
using System;
using Ptl.Device.Communication.Command;

namespace Ptl.Device.Communication.Protocol.Broadcast
{
    /// <summary>
    /// F4 900U 显示命令类型：06 00 F4 00 type。
    /// </summary>
    [Serializable]
    internal class BroadcastDisplay900UCommandProtocol : BroadcastSettingProtocol
    {
        public BroadcastDisplay900UCommandProtocol()
            : base(0xF4)
        {
        }

        public void SetDisplay900UCommandType(F4Display900UCommandType value)
        {
            // The cast keeps only the low 16 bits of the enum value, which are sent high byte
            // first.
            this.Value = (ushort)value;
        }
    }
}
