/*
 * Writes an F3FnLongPressResult to register F3. The enum's numeric value fills the two value
 * bytes.
 */
using System;
using Ptl.Device.Communication.Command;

namespace Ptl.Device.Communication.Protocol.Broadcast
{
    /// <summary>
    /// F3 Fn 长按结果：06 00 F3 00 result。
    /// </summary>
    [Serializable]
    internal class BroadcastFnLongPressProtocol : BroadcastSettingProtocol
    {
        public BroadcastFnLongPressProtocol()
            : base(0xF3)
        {
        }

        public void SetFnLongPressResult(F3FnLongPressResult value)
        {
            this.Value = (ushort)value;
        }
    }
}
