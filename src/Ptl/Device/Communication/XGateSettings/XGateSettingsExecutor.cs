/*
 * Wraps a ModbusClient with one method per XGate setting: each builds a protocol object, copies
 * any input into it, and hands it to the client, and reads return what client.Execute<T> yields as
 * the typed setting. Reads and writes of the same setting use different protocol classes, so the
 * encoding of each direction is changed in a separate place. No state is kept besides the client,
 * and calls are independent except Reboot, which reconnects after sending its command.
 */
using System;
using System.Collections.Generic;

using Ptl.Device.Communication.Protocol.XGateProtocols;

namespace Ptl.Device.Communication.XGateSettings
{
    /// <summary>
    /// 执行XGate的配置操作
    /// </summary>
    public class XGateSettingsExecutor
    {
        /// <summary>
        /// Modbus客户端
        /// </summary>
        private readonly ModbusClient client;

        /// <summary>
        /// Initializes a new instance of the <see cref="XGateSettingsExecutor"/> class.
        /// </summary>
        /// <param name="client">Modbus客户端</param>
        /// <exception cref="System.ArgumentNullException">ArgumentNullException</exception>
        public XGateSettingsExecutor(ModbusClient client)
        {
            // Null is rejected at construction so every later call can use the client without
            // checking it.
            if (client == null)
            {
                throw new ArgumentNullException("client");
            }
            this.client = client;
        }

        /// <summary>
        /// 获取XGate控制板和下位机通信的串口设置
        /// </summary>
        /// <returns>串口设置</returns>
        public SerialPortSettings GetSerialPortSettings()
        {
            var action = new XGateSerialPortProtocols.SerialPortSettingsProtocol();
            return this.client.Execute<SerialPortSettings>(action);
        }

        /// <summary>
        /// 设置XGate控制板和下位机通信的串口设置
        /// </summary>
        /// <param name="settings">串口设置</param>
        public void SetSerialPortSettings(SerialPortSettings settings)
        {
            // The settings are handed over unchecked; null is not rejected here.
            var action = new SerialPortProtocols.SerialPortProtocol();
            action.Settings = settings;

            // Any value Execute returns is ignored here.
            this.client.Execute(action);
        }

        /// <summary>
        /// 获取XGate控制板和下位机通信的帧间延时
        /// </summary>
        /// <returns>帧间延时</returns>
        public InFrameDelay GetInFrameDelay()
        {
            var action = new XGateFrameDelayProtocols.InFrameDelayProtocol();
            // Reads and writes of the delay use protocol classes from different groups,
            // XGateFrameDelayProtocols and InFrameDelayProtocols, both named InFrameDelayProtocol.
            return this.client.Execute<InFrameDelay>(action);
        }

        /// <summary>
        /// 设置XGate控制板和下位机通信的帧间延时
        /// </summary>
        /// <param name="delay">帧间延时</param>
        public void SetInFrameDelay(InFrameDelay delay)
        {
            var action = new InFrameDelayProtocols.InFrameDelayProtocol();
            action.Delay = delay;

            this.client.Execute(action);
        }

        /// <summary>
        /// 获取XGate的当前连接的安全设置，包括本机通信端口和允许访问本机的IP列表
        /// </summary>
        /// <returns>当前连接的安全设置</returns>
        public CommunicationSecurity GetCommunicationSecurity()
        {
            var action = new XGateSecurityProtocols.CommunicationSecurityProtocol();
            return this.client.Execute<CommunicationSecurity>(action);
        }

        /// <summary>
        /// 设置XGate的当前连接的安全设置，包括本机通信端口和允许访问本机的IP列表
        /// </summary>
        /// <param name="communicationSecurity">当前连接的安全设置</param>
        public void SetCommunicationSecurity(CommunicationSecurity communicationSecurity)
        {
            var action = new SecurityProtocols.CommunicationSecurityProtocol();
            // As with the other setters, the caller's object is passed unchecked, including its
            // HostIPs list, whose count is not compared with MaxHostIPsCount here.
            action.Security = communicationSecurity;

            this.client.Execute(action);
        }

        /// <summary>
        /// 获取指定总线允许的地址范围
        /// </summary>
        /// <param name="busIndex">总线索引, [1, 4]</param>
        /// <returns>总线上最大地址范围</returns>
        public DeviceAddressRange GetDeviceAddressRange(byte busIndex)
        {
            var action = new XGateAddressRangeProtocols.DeviceAddressRangeProtocol();
            // The bus index goes to the protocol unchecked; the range 1 to 4 given above is not
            // enforced in this method.
            action.Value = busIndex;

            return this.client.Execute<DeviceAddressRange>(action);
        }

        /// <summary>
        /// 设置指定总线允许的地址范围并保存
        /// </summary>
        /// <param name="range">总线上最大地址范围</param>
        public void SetDeviceAddressRange(DeviceAddressRange range)
        {
            var action = new AddressRangeProtocols.AddressRangeProtocol();
            // The range's address count is not compared with MaxAddressesCount before sending.
            action.AddressRange = range;

            this.client.Execute(action);
        }

        /// <summary>
        /// 重启XGate模块
        /// </summary>
        public void Reboot()
        {
            // 1. 先发送命令
            var command = new XGatePlainCommandProtocols.PlainCommandProtocol();
            // The command is sent first and only then does the client reconnect; if Execute
            // throws, RebootReconnect is not reached.
            this.client.Execute(command);

            this.client.RebootReconnect();
        }

        /// <summary>
        /// 查询下位机设备在线状态
        /// </summary>
        /// <param name="addresses">查询的地址列表</param>
        /// <returns>返回在线和离线的设备</returns>
        /// <remarks>其中写死的查询block 1和block 2,如果实际下挂设备数量大于256, 代码需要改</remarks>
        public DevicesOnlineStatus QueryDevicesOnlineStatus(IEnumerable<byte> addresses)
        {
            // 1. 执行查询
            var action = new XGateOnlineStatusProtocols.OnlineStatusProtocol();
            // Each address is added in enumeration order; a null sequence throws
            // NullReferenceException before anything is sent.
            foreach (var address in addresses)
            {
                action.Addresses.Add(address);
            }

            return this.client.Execute<DevicesOnlineStatus>(action);
        }

        /// <summary>
        /// 读取设备连接的AP的AP名和RSSI值
        /// </summary>
        /// <returns></returns>
        public APAndRSSI QueryAPAndRSSI()
        {
            var action = new XGateApRssiProtocols.ApRssiProtocol();
            return this.client.Execute<APAndRSSI>(action);
        }

        /// <summary>
        /// Uses a protocol from DgiotStatusProtocols, while DoReadDgiotWifiStatic uses a different
        /// protocol for the same DgiotStatic result type, so the two reads fill the same shape from
        /// different requests.
        /// </summary>
        public DgiotStatic DoReadDgiotStatic()
        {
            var action = new DgiotStatusProtocols.DgiotStatusProtocol();
            return this.client.Execute<DgiotStatic>(action);
        }

        public DgiotWifi DoReadDgiotWifi()
        {
            var action = new XGateDgiotWifiProtocols.DgiotWifiProtocol();
            return this.client.Execute<DgiotWifi>(action);
        }
        public DgiotStatic DoReadDgiotWifiStatic()
        {
            var action = new XGateDgiotStaticProtocols.DgiotStaticProtocol();
            return this.client.Execute<DgiotStatic>(action);
        }

        /// <summary>
        /// Writes go through NetworkProtocols, whereas DoWriteDgiotWifiStatic sends the same
        /// DgiotStatic type through EthernetProtocols; the model is handed over unchecked.
        /// </summary>
        public void DoWriteDgiotStatic(DgiotStatic model)
        {
            var action = new NetworkProtocols.NetworkProtocol();
            action.Network = model;
            this.client.Execute(action);
        }

        /// <summary>
        /// The model is passed as is; there is no null check before Execute.
        /// </summary>
        public void DoWriteDgiotWifi(DgiotWifi model)
        {
            var action = new WifiProtocols.WifiProtocol();
            action.Wifi = model;
            this.client.Execute(action);
        }

        public void DoWriteDgiotWifiStatic(DgiotStatic model)
        {
            var action = new EthernetProtocols.EthernetProtocol();
            action.Ethernet = model;
            this.client.Execute(action);
        }
    }
}
