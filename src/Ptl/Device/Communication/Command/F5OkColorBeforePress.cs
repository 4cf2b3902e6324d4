using System;

namespace Ptl.Device.Communication.Command
{
    /// <summary>
    /// F5 按下前 OK 键颜色：有显示时的颜色占高半字节，无显示时的颜色占低半字节。
    /// </summary>
    [Serializable]
    public struct F5OkColorBeforePress
    {
        private readonly F5OkColorWithDisplay withDisplay;
        private readonly F5OkColorWithoutDisplay withoutDisplay;

        public F5OkColorBeforePress(F5OkColorWithDisplay withDisplay, F5OkColorWithoutDisplay withoutDisplay)
        {
            this.withDisplay = withDisplay;
            this.withoutDisplay = withoutDisplay;
        }

        public F5OkColorWithDisplay WithDisplay
        {
            get { return this.withDisplay; }
        }

        public F5OkColorWithoutDisplay WithoutDisplay
        {
            get { return this.withoutDisplay; }
        }

        public byte ToByte()
        {
            // The two enum values are combined with a bitwise OR. The byte is only correct if each
            // value keeps its bits in its own nibble, as the summary describes; overlapping bits
            // would merge.
            return (byte)((int)this.withDisplay | (int)this.withoutDisplay);
        }
    }
}
