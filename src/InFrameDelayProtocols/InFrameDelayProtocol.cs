/*
 * Sends two delay values, AfterReceived and then AfterSent, as the last two bytes of a seven-byte
 * frame that follows a fixed five-byte header.
 */
using System;
using Ptl.Device.Communication.XGateSettings;

namespace InFrameDelayProtocols
{
    [Serializable]
    internal class InFrameDelayProtocol : Ptl.Device.Communication.Protocol.XGateProtocols.IXGateProtocol
    {
        #region Ptl.Device.Communication.Protocol.XGateProtocols.IXGateProtocol 成员

        private InFrameDelay m_Delay;

        public InFrameDelay Delay
        {
            set
            {
                // Null is refused so that ToSendData can read both values. Before the first set,
                // the field is still null.
                if (value == null)
                {
                    throw new ArgumentNullException("value不能为null。");
                }
                m_Delay = value;
            }
            get
            {
                return m_Delay;
            }
        }

        public byte[] ToSendData()
        {
            return new byte[] { 0x10, 0x00, 0x02, 0x00, 0x00, Delay.AfterReceived, Delay.AfterSent };
        }

        #endregion
    }
}
