using System;
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Command;
using Ptl.Device.Communication.Protocol.Unicast;

namespace Ptl.Device
{
    /// <summary>
    /// 表示 Ptl.Device.Device.Ptl800U 设备所支持的发光板。
    /// </summary>
    /// <remarks>
    /// 注：此类增加了在不同环境下实例化操作的兼容性。
    /// </remarks>
    [Obsolete("推荐使用 Ptl900U 代替")]
    [Serializable]
    public class Ptl800U : Ptl900U
    {
    }
}
