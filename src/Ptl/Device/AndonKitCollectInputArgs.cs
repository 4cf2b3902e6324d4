using System;
using Ptl.Device.Communication.Command;

namespace Ptl.Device
{
    /// <summary>
    /// 为 Andon Kit 类的安灯套件选择信号输入事件提供数据。
    /// </summary>
    public class AndonKitCollectInputArgs : EventArgs
    {
        /// <summary>
        /// 获取选择信号输入的全部端口的状态。
        /// </summary>
        public InputPortStatus Status { get; private set; }

        /// <summary>
        /// 初始化<see cref="AndonKitCollectInputArgs"/>类的实例。
        /// </summary>
        /// <param name="status">选择信号输入的全部端口的状态。</param>
        public AndonKitCollectInputArgs(InputPortStatus status)
        {
            // The status is captured once at construction; handlers can read it but not replace
            // it.
            this.Status = status;
        }
    }
}
