using System;

namespace Ptl.Device
{
    /// <summary>
    /// 代表 <see cref="Ptl.Device.PtlTHS.ReadTHSValue"/> 事件的数据。
    /// </summary>
    public class THSEventArgs : EventArgs
    {
        private THS_Value _value;

        /// <summary>
        /// 获取或设置 <see cref="Ptl.Device.THS_Value"/>。
        /// </summary>
        /// <value><see cref="Ptl.Device.THS_Value"/>。</value>
        /// <since>1.9.0</since>
        public THS_Value Value
        {
            get { return _value; }
            private set { _value = value; }
        }

        /// <summary>
        /// 初始化 <see cref="Ptl.Device.THSEventArgs"/> 类的新实例。
        /// </summary>
        /// <param name="value"><see cref="Ptl.Device.THS_Value"/>。</param>
        public THSEventArgs(THS_Value value)
        {
            // The value is stored as given; a null value is not rejected here.
            Value = value;
        }
    }
}
