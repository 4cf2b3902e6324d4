/*
 * Writes an F5OkColorBeforePress to register F5. The struct has already packed both colors into
 * one byte.
 */
using System;
using Ptl.Device.Communication.Command;

namespace Ptl.Device.Communication.Protocol.Broadcast
{
    /// <summary>
    /// F5 按下前 OK 键颜色：06 00 F5 00 color。
    /// </summary>
    [Serializable]
    internal class BroadcastOkColorBeforePressProtocol : BroadcastSettingProtocol
    {
        public BroadcastOkColorBeforePressProtocol()
            : base(0xF5)
        {
        }

        public void SetOkColorBeforePress(F5OkColorBeforePress value)
        {
            this.Value = value.ToByte();
        }
    }
}
