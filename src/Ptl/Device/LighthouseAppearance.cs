using System;
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;
using Ptl.Device.Communication.Command;

namespace Ptl.Device
{
    /// <summary>
    /// 表示 <see cref="Lighthouse"/> 的外观。
    /// </summary>
    [Serializable]
    public class LighthouseAppearance
    {
        private bool on;

        /// <summary>
        /// 获取或设置指示是否开灯的 <see cref="Boolean"/> 值。
        /// </summary>
        public bool ON
        {
            get { return on; }
            set { on = value; }
        }

        /// <summary>
        /// Period and Ratio are kept when the light goes off and are not cleared.
        /// </summary>
        private LightOnOffPeriod period;

        /// <summary>
        /// 获取或设置指示开灯时的 <see cref="LightOnOffPeriod"/> 值。
        /// </summary>
        public LightOnOffPeriod Period
        {
            get { return period; }
            set { period = value; }
        }

        private LightOnOffRatio ratio;

        /// <summary>
        /// 获取或设置指示开灯时的 <see cref="LightOnOffRatio"/> 值。
        /// </summary>
        public LightOnOffRatio Ratio
        {
            get { return ratio; }
            set { ratio = value; }
        }
    }
}
