/*
 * Builds a five-byte frame that sets one output port, chosen by PortIndex, from an
 * OutputPortStatus. When the status is on, its period and ratio are folded into a single byte
 * together with the 0x20 flag. Otherwise that byte is zero.
 */
using System;
using Ptl.Device.Communication.Command;

namespace OutputPortProtocols
{
    /// <summary>
    /// 信号灯输出 协议
    /// </summary>
    [Serializable]
    internal class OutputPortProtocol : Ptl.Device.Communication.Protocol.XGateProtocols.IXGateProtocol
    {
        #region Ptl.Device.Communication.Protocol.XGateProtocols.IXGateProtocol 成员

        private OutputPortStatus m_Status = new OutputPortStatus();

        public OutputPortStatus Status
        {
            set
            {
                if (value == null)
                {
                    // Null becomes a fresh status, so ToSendData never reads a null Status.
                    value = new OutputPortStatus();  
                }

                m_Status = value;
            }
            get
            {
                return m_Status;
            }
        }

        private byte m_Port = 0x00;

        public byte PortIndex
        {
            set
            {
                m_Port = value;
            }
            get
            {
                return m_Port;
            }
        }

        public byte[] ToSendData()
        {
            // The three values are merged with bitwise OR, so they share one byte. If period and
            // ratio both cast to 0, a port that is on sends 0x20.
            byte p = (Status.ON == true)
                ? (byte)((0x20) | (byte)Status.OnOffPeriod | (byte)Status.OnOffRatio)
                : (byte)0x00;

            return new byte[] { 0x06, 0x00, 0x03, this.PortIndex, p };
        }

        #endregion
    }
}
