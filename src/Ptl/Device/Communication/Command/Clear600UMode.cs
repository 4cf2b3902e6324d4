/*
 * Selects what a clear command on a 600U device resets; All, FirstRow and SecondRow carry Obsolete
 * attributes, while Sound and Button do not.
 */
using System;

namespace Ptl.Device.Communication.Command
{
    public enum Clear600UMode
    {
        [Obsolete("PtlIOPortWith600U.Controller.Clear(Clear600UMode.All) 会额外清除宿主设备上的条码缓存、灯塔显示")]
        All = 0x00,
        [Obsolete("多款设备间表现不一致，请使用 Ptl600U.Display(string.Empty, LightColor.Off) 代替")]
        FirstRow = 0x01,
        [Obsolete("多款设备间表现不一致，请使用 Ptl600U.Display(string.Empty, LightColor.Off) 代替")]
        SecondRow = 0x02,
        Sound = 0x03,
        /// <summary>
        /// Button jumps to 0x10 instead of following Sound at 0x03.
        /// </summary>
        Button = 0x10,
    }
}
