using System;

namespace Ptl.Device.Communication.Command
{
    /// <summary>
    /// F8 蜂鸣器和 OK 键是否可用。
    /// </summary>
    [Serializable]
    public class F8BeepAndOkButtonUsability
    {
        public bool BeepEnabled { get; set; }

        public bool OkButtonEnabled { get; set; }

        /// <summary>
        /// 第 0 位为蜂鸣器，第 1 位为 OK 键。
        /// </summary>
        public byte ToByte()
        {
            return (byte)((this.BeepEnabled ? 0x01 : 0x00) | (this.OkButtonEnabled ? 0x02 : 0x00));
        }
    }
}
