/*
 * Builds a seven-byte unicast frame that switches one output on or off with a blink period and
 * ratio, and returns any reply unchanged. The output, on flag, period and ratio are plain settable
 * fields. ToSendData packs the last three into one LightMode byte.
 */
namespace LightProtocols
{
    /// <summary>
    /// 点亮某个灯/灭 协议
    /// </summary>
    internal class LightProtocol : Ptl.Device.Communication.Protocol.Unicast.IUnicastProtocol<byte[]>
    {
        #region Ptl.Device.Communication.Protocol.Unicast.IUnicastProtocol 成员

        private Ptl.Device.AndonKitOutput m_AndonKitOutput = Ptl.Device.AndonKitOutput.DO1;

        public Ptl.Device.AndonKitOutput Output
        {
            get
            {
                return this.m_AndonKitOutput;
            }
            set
            {
                this.m_AndonKitOutput = value;
            }
        }

        /// <summary>
        /// Starts as off, so a protocol that is never set sends the off color.
        /// </summary>
        private bool m_State = false;

        public bool IsOn
        {
            get
            {
                return this.m_State;
            }
            set
            {
                m_State = value;
            } 
        }
        
        private Ptl.Device.Communication.Command.LightOnOffPeriod m_LightOnOffPeriod;

        public Ptl.Device.Communication.Command.LightOnOffPeriod Period
        {
            set
            {
                m_LightOnOffPeriod = value;
            }
            get
            {
                return m_LightOnOffPeriod;
            }
        }

        private Ptl.Device.Communication.Command.LightOnOffRatio m_LightOnOffRatio;

        public Ptl.Device.Communication.Command.LightOnOffRatio Ratio
        {
            set
            {
                m_LightOnOffRatio = value;
            }
            get
            {
                return m_LightOnOffRatio;
            }
        }

        public byte[] FromReceivedData(byte[] receivedData)
        {
            return receivedData;
        }

        public byte[] ToSendData()
        {
            Ptl.Device.Communication.Command.LightMode lightMode = new Ptl.Device.Communication.Command.LightMode();
            
            // On maps only to red, and off sends the Off color. Both cases carry the same period
            // and ratio.
            lightMode.Color = (this.m_State) ? Ptl.Device.Communication.Command.LightColor.Red : Ptl.Device.Communication.Command.LightColor.Off;

            lightMode.Period = this.Period;
            lightMode.Ratio = this.Ratio;

            // Output is cast to its enum byte value. The leading 0x10, 0x03 and the trailing 0x40,
            // 0x00, 0x00 are fixed. The frame matches the Andon kit frame except in the second
            // byte.
            return new byte[] { 0x10, 0x03, (byte)this.Output, lightMode.ToByte(), 0x40, 0x00, 0x00 };
        }

        #endregion
    }
}
