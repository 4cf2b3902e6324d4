using System;

namespace Ptl.Device
{
    /// <summary>
    /// 代表 读Rfid卡固件数据长度 事件的数据。
    /// </summary>
    public class ReadHRDLengthArgs : EventArgs
    {
        private byte _length;

        /// <summary>
        /// 获取或设置 <see cref="Ptl.Device.ReadHRDLengthArgs.Length"/>。
        /// </summary>
        /// <value><see cref="Ptl.Device.ReadHRDLengthArgs.Length"/>。</value>
        /// <since>1.9.4</since>
        public byte Length
        {
            get { return _length; }
            private set { _length = value; }
        }

        /// <summary>
        /// 初始化 <see cref="Ptl.Device.ReadHRDLengthArgs"/> 类的新实例。
        /// </summary>
        /// <param name="length">Length。</param>
        public ReadHRDLengthArgs(byte length)
        {
            // The length is stored as given; any byte value is accepted.
            Length = length;
        }
    }
}
