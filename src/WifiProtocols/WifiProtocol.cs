/*
 * Sends the Wi-Fi name and password as UTF-8 text after a fixed five-byte header. Each string ends
 * in a zero byte that marks where it stops, and the frame has no length field.
 */
using System;
using System.Text;

using Ptl.Device.Communication.XGateSettings;

namespace WifiProtocols
{
    /// <summary>
    /// dgiot-wifi 协议
    /// </summary>
    internal class WifiProtocol : Ptl.Device.Communication.Protocol.XGateProtocols.IXGateProtocol
    {
        #region Ptl.Device.Communication.Protocol.XGateProtocols.IXGateProtocol 成员

        private DgiotWifi m_Param;

        public DgiotWifi Wifi
        {
            set
            {
                m_Param = value;
            }
            get
            {
                return m_Param;
            }
        }

        public byte[] ToSendData()
        {
            // SSID "ab" and password "cd" give "ab\0cd\0", which is six bytes, so the frame is
            // eleven bytes long. Non-ASCII characters take several UTF-8 bytes each.
            string text = String.Format("{0}\0{1}\0", Wifi.SSID, Wifi.PWD);
            byte[] textBytes = Encoding.UTF8.GetBytes(text);
            byte[] sendData = new byte[5 + textBytes.Length];
            sendData[0] = 0x10;
            sendData[1] = 0x00;
            sendData[2] = 0x07;
            sendData[3] = 0x00;
            sendData[4] = 0x00;
            Array.Copy(textBytes, 0, sendData, 5, textBytes.Length);
            return sendData;
        }

        #endregion
    }
}
