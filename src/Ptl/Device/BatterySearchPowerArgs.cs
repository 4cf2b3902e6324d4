/*
 * Event data carrying one decoded battery power reading.
 */
using System;

namespace Ptl.Device
{

    /// <summary>
    /// 电源搜索截位的结果。
    /// </summary>
    public class BatterySearchPowerArgs : EventArgs
    {
        /// <summary>
        /// 获取设备查找到的电源的结果。
        /// </summary>
        public BatteryPowerResult Result { get; private set; }
        /// <summary>
        /// Stores the given result as is; null is accepted.
        /// </summary>
        public BatterySearchPowerArgs(BatteryPowerResult result)
        {
            this.Result = result;
        }

    }
}
