namespace Ptl.Device.Properties
{
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    ///   一个强类型的资源类，用于查找本地化的字符串等。
    /// </summary>
    [DebuggerNonUserCode()]
    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceStore
        {
            get
            {
                if ((resourceMan == null))
                {
                    resourceMan = new ResourceManager("Ptl.Device.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   查找 "600U 显示({0})已成功处理命令。" 的本地化字符串。
        /// </summary>
        internal static string Clear600USuccessfulResultFormat
        {
            get
            {
                return ResourceStore.GetString("Clear600USuccessfulResultFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "900U 已成功处理命令。" 的本地化字符串。
        /// </summary>
        internal static string Clear900USuccessfulResult
        {
            get
            {
                return ResourceStore.GetString("Clear900USuccessfulResult", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "传感器 {0} 已成功处理命令。" 的本地化字符串。
        /// </summary>
        internal static string ClearInputPortSuccessfulResultFormat
        {
            get
            {
                return ResourceStore.GetString("ClearInputPortSuccessfulResultFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "灯塔 {0} 已成功处理命令。" 的本地化字符串。
        /// </summary>
        internal static string ClearLighthouseSuccessfulResultFormat
        {
            get
            {
                return ResourceStore.GetString("ClearLighthouseSuccessfulResultFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "按钮已成功处理命令。" 的本地化字符串。
        /// </summary>
        internal static string ClearScannerSuccessfulResult
        {
            get
            {
                return ResourceStore.GetString("ClearScannerSuccessfulResult", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "炫彩柱 已成功处理命令。" 的本地化字符串。
        /// </summary>
        internal static string ClearTeraSuccessfulResult
        {
            get
            {
                return ResourceStore.GetString("ClearTeraSuccessfulResult", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "4路通断控制器 指示灯 {0} 已成功处理命令。" 的本地化字符串。
        /// </summary>
        internal static string ClearXGateSuccessfulResultLight
        {
            get
            {
                return ResourceStore.GetString("ClearXGateSuccessfulResultLight", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "600U 采集已成功处理命令。" 的本地化字符串。
        /// </summary>
        internal static string Collect600USuccessfulResult
        {
            get
            {
                return ResourceStore.GetString("Collect600USuccessfulResult", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "900U 采集已成功处理命令。&#xD;&#xA;命令或许已执行完毕，也可以是执行中。&#xD;&#xA;当命令尚未执行完时，多次发送指令没有影响。&#xD;&#xA;当命令已执行完毕时，多次发送指令不会再次执行命令。&#xD;&#xA;{0}" 的本地化字符串。
        /// </summary>
        internal static string Collect900USuccessfulResultFormat
        {
            get
            {
                return ResourceStore.GetString("Collect900USuccessfulResultFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "900U {0} 已成功处理命令。" 的本地化字符串。
        /// </summary>
        internal static string Collect900USuccessfulResultItemFormat
        {
            get
            {
                return ResourceStore.GetString("Collect900USuccessfulResultItemFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "900U 已成功处理命令。" 的本地化字符串。
        /// </summary>
        internal static string Collect900UWithoutDisplaySuccessfulResult
        {
            get
            {
                return ResourceStore.GetString("Collect900UWithoutDisplaySuccessfulResult", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "传感器 {0} 已成功处理命令。" 的本地化字符串。
        /// </summary>
        internal static string CollectInputPortSuccessfulResultFormat
        {
            get
            {
                return ResourceStore.GetString("CollectInputPortSuccessfulResultFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "按钮已成功处理命令。" 的本地化字符串。
        /// </summary>
        internal static string CollectScannerSuccessfulResultFormat
        {
            get
            {
                return ResourceStore.GetString("CollectScannerSuccessfulResultFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "通信连接失败，设备有指示灯或显示状态可能已被更改为默认的绿色（或白色）。" 的本地化字符串。
        /// </summary>
        internal static string CommunicationLostThenSetDevicesInErrorUnknown
        {
            get
            {
                return ResourceStore.GetString("CommunicationLostThenSetDevicesInErrorUnknown", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "响应数据包CRC校验值与请求数据包的CRC校验值不相同。" 的本地化字符串。
        /// </summary>
        internal static string CrcNotTheSameFormat
        {
            get
            {
                return ResourceStore.GetString("CrcNotTheSameFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "响应数据包设备地址与请求数据包的设备地址，不相同。" 的本地化字符串。
        /// </summary>
        internal static string DeviceAddressNotTheSameFormat
        {
            get
            {
                return ResourceStore.GetString("DeviceAddressNotTheSameFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "写入参数时，显示存储数量小于采集到的数量。" 的本地化字符串。
        /// </summary>
        internal static string DeviceStoredCountLitterThanCollectedCount
        {
            get
            {
                return ResourceStore.GetString("DeviceStoredCountLitterThanCollectedCount", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "600U 显示({0})已成功处理命令。" 的本地化字符串。
        /// </summary>
        internal static string Display600USuccessfulResultFormat
        {
            get
            {
                return ResourceStore.GetString("Display600USuccessfulResultFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "items[{0}] 项为 null。" 的本地化字符串。
        /// </summary>
        internal static string Display900UItemCanNotBeNull
        {
            get
            {
                return ResourceStore.GetString("Display900UItemCanNotBeNull", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "参数“items”不能为空。" 的本地化字符串。
        /// </summary>
        internal static string Display900UItemsCanNotBeEmpty
        {
            get
            {
                return ResourceStore.GetString("Display900UItemsCanNotBeEmpty", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "示位数量不能大于255位。" 的本地化字符串。
        /// </summary>
        internal static string Display900UItemsCountCanNotBigger255
        {
            get
            {
                return ResourceStore.GetString("Display900UItemsCountCanNotBigger255", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "待显示的项数不能大于设备存储的最大项数。" 的本地化字符串。
        /// </summary>
        internal static string Display900UItemsCountCanNotBiggerThanMaxDeviceStoredItemsCount
        {
            get
            {
                return ResourceStore.GetString("Display900UItemsCountCanNotBiggerThanMaxDeviceStoredItemsCount", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "900U 显示已成功处理命令&#xD;&#xA;命令或许已执行完毕，也可以是执行中。&#xD;&#xA;当命令尚未执行完时，多次发送指令将覆盖显示内容。&#xD;&#xA;当命令已执行完毕时，多次发送指令不会再次执行命令。&#xD;&#xA;{0}" 的本地化字符串。
        /// </summary>
        internal static string Display900USuccessfulResultFormat
        {
            get
            {
                return ResourceStore.GetString("Display900USuccessfulResultFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "900U {0} 已成功处理命令。" 的本地化字符串。
        /// </summary>
        internal static string Display900USuccessfulResultItemFormat
        {
            get
            {
                return ResourceStore.GetString("Display900USuccessfulResultItemFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "灯塔 {0} 已成功处理命令。" 的本地化字符串。
        /// </summary>
        internal static string DisplayLighthouseSuccessfulResultFormat
        {
            get
            {
                return ResourceStore.GetString("DisplayLighthouseSuccessfulResultFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "炫彩柱 已成功处理命令。" 的本地化字符串。
        /// </summary>
        internal static string DisplayTeraSuccessfulResultFormat
        {
            get
            {
                return ResourceStore.GetString("DisplayTeraSuccessfulResultFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "灯塔 {0} 已成功处理命令。" 的本地化字符串。
        /// </summary>
        internal static string DisplayTeraSuccessfulResultItemFormat
        {
            get
            {
                return ResourceStore.GetString("DisplayTeraSuccessfulResultItemFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "4路通断控制器 指示灯 {0} 已成功处理命令。" 的本地化字符串。
        /// </summary>
        internal static string DisplayXGateLightSuccessfulResultFormat
        {
            get
            {
                return ResourceStore.GetString("DisplayXGateLightSuccessfulResultFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "问题已解除。最近的设备操作或休眠后，请刷新设备状态。" 的本地化字符串。
        /// </summary>
        internal static string ErrorRepairedThenRefresh
        {
            get
            {
                return ResourceStore.GetString("ErrorRepairedThenRefresh", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "按钮 FN {0} 被长按。" 的本地化字符串。
        /// </summary>
        internal static string FnLongPressedFormat
        {
            get
            {
                return ResourceStore.GetString("FnLongPressedFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "{0}已成功处理命令。" 的本地化字符串。
        /// </summary>
        internal static string LockSuccessfulResult
        {
            get
            {
                return ResourceStore.GetString("LockSuccessfulResult", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "命令报文体无数据。" 的本地化字符串。
        /// </summary>
        internal static string ModbusCommandBodyIsEmpty
        {
            get
            {
                return ResourceStore.GetString("ModbusCommandBodyIsEmpty", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "响应数据包事务处理标识符与请求数据包的事务处理标识符不相同。" 的本地化字符串。
        /// </summary>
        internal static string ModbusTransactionIdNotTheSameFormat
        {
            get
            {
                return ResourceStore.GetString("ModbusTransactionIdNotTheSameFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "有设备正在执行命令({0})，不能处理组播命令。" 的本地化字符串。
        /// </summary>
        internal static string MulticastDeviceHasUnfinishedCommandFormat
        {
            get
            {
                return ResourceStore.GetString("MulticastDeviceHasUnfinishedCommandFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "所有设备同时处理组播命令时，必需其内置装具类型全是相同。" 的本地化字符串。
        /// </summary>
        internal static string MulticastDeviceMinorTypeNotTheSame
        {
            get
            {
                return ResourceStore.GetString("MulticastDeviceMinorTypeNotTheSame", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "多个从属设备同时处理组播命令时，必需全是900U。" 的本地化字符串。
        /// </summary>
        internal static string MulticastDeviceNotPtl900U
        {
            get
            {
                return ResourceStore.GetString("MulticastDeviceNotPtl900U", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "有设备处于脱机状态，不能处理组播命令。" 的本地化字符串。
        /// </summary>
        internal static string MulticastDeviceOffline
        {
            get
            {
                return ResourceStore.GetString("MulticastDeviceOffline", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "必需先启动 UnicastCommandQueue。" 的本地化字符串。
        /// </summary>
        internal static string NeedStartUnicastCommandQueue
        {
            get
            {
                return ResourceStore.GetString("NeedStartUnicastCommandQueue", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "接收到{0}：&#xD;&#xA;{1}" 的本地化字符串。
        /// </summary>
        internal static string ReceivedDataFormat
        {
            get
            {
                return ResourceStore.GetString("ReceivedDataFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "发送了{0}：&#xD;&#xA;{1}" 的本地化字符串。
        /// </summary>
        internal static string SentDataFormat
        {
            get
            {
                return ResourceStore.GetString("SentDataFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "{0}[{1}]设置为{2}。" 的本地化字符串。
        /// </summary>
        internal static string SetOutputPortStatusSuccessfulResultFormat
        {
            get
            {
                return ResourceStore.GetString("SetOutputPortStatusSuccessfulResultFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "{1}超出范围，截为{0}。" 的本地化字符串。
        /// </summary>
        internal static string StringOutOfRangeFormat
        {
            get
            {
                return ResourceStore.GetString("StringOutOfRangeFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "{0}已成功处理命令。" 的本地化字符串。
        /// </summary>
        internal static string UnlockSuccessfulResult
        {
            get
            {
                return ResourceStore.GetString("UnlockSuccessfulResult", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "启动&quot;{0}&quot;接收和转发终端。" 的本地化字符串。
        /// </summary>
        internal static string XConverterStartFormat
        {
            get
            {
                return ResourceStore.GetString("XConverterStartFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "终止&quot;{0}&quot;接收和转发终端。" 的本地化字符串。
        /// </summary>
        internal static string XConverterStopFormat
        {
            get
            {
                return ResourceStore.GetString("XConverterStopFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "启动&quot;{0}&quot;光电继电器。" 的本地化字符串。
        /// </summary>
        internal static string XGateStartFormat
        {
            get
            {
                return ResourceStore.GetString("XGateStartFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "终止&quot;{0}&quot;光电继电器。" 的本地化字符串。
        /// </summary>
        internal static string XGateStopFormat
        {
            get
            {
                return ResourceStore.GetString("XGateStopFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "启动&quot;{0}&quot;中继转换器。" 的本地化字符串。
        /// </summary>
        internal static string XRelayStartFormat
        {
            get
            {
                return ResourceStore.GetString("XRelayStartFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "终止&quot;{0}&quot;中继转换器。" 的本地化字符串。
        /// </summary>
        internal static string XRelayStopFormat
        {
            get
            {
                return ResourceStore.GetString("XRelayStopFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "状态已成功处理命令。" 的本地化字符串。
        /// </summary>
        internal static string ClearStatusSuccessfulResult
        {
            get
            {
                return ResourceStore.GetString("ClearStatusSuccessfulResult", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 " - " 的本地化字符串。
        /// </summary>
        internal static string Dash
        {
            get
            {
                return ResourceStore.GetString("Dash", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "GB2312" 的本地化字符串。
        /// </summary>
        internal static string Ptl900USurfaceTextEncoding
        {
            get
            {
                return ResourceStore.GetString("Ptl900USurfaceTextEncoding", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "device" 的本地化字符串。
        /// </summary>
        internal static string PtlDeviceNull
        {
            get
            {
                return ResourceStore.GetString("PtlDeviceNull", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "ioPort" 的本地化字符串。
        /// </summary>
        internal static string PtlIOPortNull
        {
            get
            {
                return ResourceStore.GetString("PtlIOPortNull", resourceCulture);
            }
        }

        /// <summary>
        ///   查找 "炫彩柱 {0} 已成功处理命令。{1}" 的本地化字符串。
        /// </summary>
        internal static string SatelliteLightSuccessfulResultFormat
        {
            get
            {
                return ResourceStore.GetString("SatelliteLightSuccessfulResultFormat", resourceCulture);
            }
        }
    }
}
