using System;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Ptl.Device
{
    /// <summary>
    /// 扫描器设备。
    /// </summary>
    [Serializable]
    public class PtlIBS : PtlIOPort
    {
        private PtlIBSType minorType;

        /// <summary>
        /// 初始化 <see cref="PtlIBS"/> 的新实例。
        /// </summary>
        public PtlIBS()
        {
            // MajorType is set before the port collections are built, because the ports' commands
            // read it from their owner.
            this.MajorType = PtlDeviceType.PtlIBS;
            InitializeDevice();
        }

        /// <summary>
        /// 使用指定的地址初始化 <see cref="PtlIBS"/> 的新实例。
        /// </summary>
        /// <param name="address">PTL 设备地址。</param>
        public PtlIBS(byte address)
            : this()
        {
            // Runs after the default constructor, which has already built the default minor-type
            // ports.
            this.Address = address;
        }

        /// <summary>
        /// 使用指定的地址和次类型初始化 <see cref="PtlIBS"/> 的新实例。
        /// </summary>
        /// <param name="address">PTL 设备地址。</param>
        /// <param name="minorType">PTL 设备的次类型。</param>
        public PtlIBS(byte address, PtlIBSType minorType)
            : this(address)
        {
            // Setting the minor type rebuilds both collections, replacing the ports created by the
            // default constructor.
            this.MinorType = minorType;
        }

        /// <summary>
        /// 获取或设置 <see cref="PtlIBSType"/> 枚举指定的 PTL 设备次类型。
        /// </summary>
        public PtlIBSType MinorType
        {
            get { return minorType; }
            set
            {
                minorType = value;
                // Every assignment rebuilds the ports, even with the same value, discarding their
                // queued commands and appearance.
                InitializeDevice();
            }
        }

        private void InitializeDevice()
        {
            switch (minorType)
            {
                case PtlIBSType.DI1DO4:
                    this.InputPorts = new IOPortCollection<InputPort>(this, 1);
                    this.Lighthouses = new IOPortCollection<Lighthouse>(this, 4);
                    break;
                case PtlIBSType.DI1DO3:
                    this.InputPorts = new IOPortCollection<InputPort>(this, 1);
                    this.Lighthouses = new IOPortCollection<Lighthouse>(this, 3);
                    break;
                // Any other minor type, including the default, has no input ports and five lights.
                default:
                    this.InputPorts = new IOPortCollection<InputPort>();
                    this.Lighthouses = new IOPortCollection<Lighthouse>(this, 5);
                    break;
            }
        }

        /// <summary>
        /// 获取扫描器对象。
        /// </summary>
        /// <value><see cref="Scanner"/> 已打包的扫描器对象。</value>
        /// <remarks>
        /// 推荐使用 <see cref="PtlGroup"/> 来组织通信。
        /// </remarks>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new Scanner Scanner
        {
            // Hidden from the editor only; it reads and writes the same scanner as the base
            // property.
            get { return base.Scanner; }
            set { base.Scanner = value; }
        }

    }
}
