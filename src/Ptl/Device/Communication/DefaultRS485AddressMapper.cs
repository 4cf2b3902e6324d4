namespace Ptl.Device.Communication
{
    /// <summary>
    /// 为默认RS485设备地址映射方式提供扩展支持
    /// </summary>
    public enum DefaultRS485AddressMapper
    {
        /// <summary>
        /// 原始方式
        /// </summary>
        Original,
        /// <summary>
        /// 50分表方式
        /// </summary>
        SplittedBy50,
        /// <summary>
        /// 100分表方式
        /// </summary>
        SplittedBy100
    }
}
