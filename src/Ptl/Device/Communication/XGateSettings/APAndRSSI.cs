using System;

namespace Ptl.Device.Communication.XGateSettings
{
    /// <summary>
    /// WIFI连接的APSSID和RSSI
    /// </summary>
    [Serializable]
    public class APAndRSSI
    {
        /// <summary>
        /// WIFI连接的APSSID
        /// </summary>
        public string AP{get;set;}
        /// <summary>
        /// WIFI连接的RSSI
        /// </summary>
        public byte RSSI { get; set; }
    }
}
