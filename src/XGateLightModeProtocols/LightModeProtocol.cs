/*
 * Sends a five-byte request whose last byte combines the current LightMode's Color, Period and
 * Ratio values with bitwise OR.
 */
using System;
using Ptl.Device.Communication.Command;
using Ptl.Device.Communication.Protocol.XGateProtocols;

namespace XGateLightModeProtocols
{
    /// <summary>
    /// 写输出端口状态协议
    /// </summary>
    [Serializable]
    internal class LightModeProtocol : IXGateProtocol
    {
        #region 属性
        private LightMode lightMode = LightMode.Default;

        public LightMode LightMode
        {
            get { return lightMode; }
            // Assigning null falls back to LightMode.Default, so ToSendData never reads members of
            // a null mode.
            set { lightMode = value ?? LightMode.Default; }
        }
        #endregion

        public byte[] ToSendData()
        {
            byte mode = (byte) ((byte) LightMode.Color | (byte) LightMode.Period | (byte) LightMode.Ratio);
            return new byte[] {0x06, 0x00, 0x01, 0x00, mode};
        }
    }
}
