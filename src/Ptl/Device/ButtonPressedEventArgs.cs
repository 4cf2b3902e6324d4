using System;

namespace Ptl.Device
{
    /// <summary>
    /// 为发生了按钮按下事件的后续操作提供数据。
    /// </summary>
    public class ButtonPressedEventArgs : EventArgs
    {
        /// <summary>
        /// 获取或设置发生了按钮按下事件的按钮号。
        /// </summary>
        public byte ButtonNumber { get; private set; }

        /// <summary>
        /// 初始化<see cref="ButtonPressedEventArgs"/>类的实例。
        /// </summary>
        /// <param name="buttonNumber">发生了按钮按下事件的按钮号。</param>
        public ButtonPressedEventArgs(byte buttonNumber)
        {
            // The raw button number reported by the device; it is not checked against the
            // AndonKitButtonNumber values.
            this.ButtonNumber = buttonNumber;
        }
    }
}
