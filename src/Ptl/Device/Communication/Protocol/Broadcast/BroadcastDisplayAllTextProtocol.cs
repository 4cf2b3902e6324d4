/*
 * Writes a DisplayAllTextType to register E0. The enum's numeric value is split into high and low
 * bytes.
 */
using System;
using Ptl.Device.Communication.Command;

namespace Ptl.Device.Communication.Protocol.Broadcast
{
    /// <summary>
    /// 显示测试文本：06 00 E0 typeHi typeLo。
    /// </summary>
    [Serializable]
    internal class BroadcastDisplayAllTextProtocol : BroadcastSettingProtocol
    {
        public BroadcastDisplayAllTextProtocol()
            : base(0xE0)
        {
        }

        public void SetDisplayAllTextType(DisplayAllTextType value)
        {
            this.Value = (ushort)value;
        }
    }
}
