/*
 * Serializable pair of byte-sized inter-frame delay values with preset defaults, read from and
 * written to the device by the settings executor.
 */
namespace Ptl.Device.Communication.XGateSettings
{
    using System;

    /// <summary>
    /// 帧间延时，单位：毫秒
    /// </summary>
    [Serializable]
    public class InFrameDelay
    {
        /// <summary>
        /// 默认帧间发送间隔
        /// </summary>
        private byte afterSent = 6;

        /// <summary>
        /// 获取或设置执行一次发送之后，旧平台帧间接收间隔
        /// </summary>
        public byte AfterSent
        {
            get
            {
                return this.afterSent;
            }

            // Being a byte, the value can only range from 0 to 255.
            set
            {
                this.afterSent = value;
            }
        }

        /// <summary>
        /// 默认帧间接收间隔
        /// </summary>
        private byte afterReceived = 5;

        /// <summary>
        /// 获取或设置执行一次发送之后，新平台信号下达间隔
        /// </summary>
        public byte AfterReceived
        {
            get
            {
                return this.afterReceived;
            }

            // No range check beyond the byte type; zero is accepted.
            set
            {
                this.afterReceived = value;
            }
        }
    }
}
