using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Command;
using Ptl.Device.Communication.XGateConfig;
using Ptl.Device.Communication.XGateSettings;
using Ptl.Device.Log;
using Ptl.Device.StandIn;
using Xunit;

namespace Ptl.Device.Tests
{
    public class TransportTests
    {
        [Fact]
        public void RelayCarriesDisplayPressAndReadsAsRtuFrames()
        {
            using (DeviceStandIn standIn = new DeviceStandIn(Framing.Rtu))
            {
                XRelay relay = new XRelay("127.0.0.1", standIn.Port);
                Ptl600U display = new Ptl600U(1);
                PtlTHS sensor = new PtlTHS { Address = 3 };
                relay.Bus.Devices.AddOrUpdate(display);
                relay.Bus.Devices.AddOrUpdate(sensor);
                int pressed = 0;
                List<THS_Value> values = new List<THS_Value>();
                display.Pressed += (s, e) => pressed++;
                sensor.ReadTHSValue += (s, e) => values.Add(e.Value);
                standIn.SetReply(1, new byte[] { 0x03, 0x00, 0x00, 0x00, 0x03 }, 0x03, 0x01, 0x01);
                standIn.SetReply(3, new byte[] { 0x03, 0x00, 0x00, 0x00, 0x0E }, 0x03, 0x04, 0x01, 0xF4, 0x00, 0xC8);
                relay.StartUnicastCommandQueue();
                try
                {
                    display.Display("OK", LightColor.Green, true);
                    sensor.Read();
                    Assert.True(XGateRun.Until(() => pressed == 1 && values.Count == 1));
                    Assert.Equal(500, values[0].Humidity);
                    ReceivedFrame first = standIn.Received.First();
                    Assert.Equal(DeviceStandIn.Crc16(first.Raw, first.Raw.Length - 2), first.Raw.Skip(first.Raw.Length - 2));

                    standIn.BadCrcUnits.Add(3);
                    sensor.Read();
                    Assert.True(XGateRun.Until(() => values.Count == 2));
                    Assert.Null(values[1]);
                }
                finally
                {
                    relay.StopUnicastCommandQueue(true);
                    relay.Dispose();
                    relay.Dispose();
                }
            }
        }

        private class Wrapper : IProtocolInterceptor
        {
            public ProtocolInterceptorRequestWrapDatas PrepareRequestWrapDatas(int requestDataLength)
            {
                return new ProtocolInterceptorRequestWrapDatas { Prefix = new byte[] { 0xAA, (byte)requestDataLength }, Suffix = new byte[] { 0xCC }, Tag = requestDataLength };
            }

            public int GetResponsePrefixLength(int requestDataLength, ProtocolInterceptorRequestWrapDatas requestWrapDatas)
            {
                return 2;
            }

            public int GetResponseSuffixLength(int requestDataLength, ProtocolInterceptorRequestWrapDatas requestWrapDatas)
            {
                return 1;
            }
        }

        [Fact]
        public void InterceptorWrapsEachRequestAndHandsOnTheReplyWrapping()
        {
            using (DeviceStandIn standIn = new DeviceStandIn { RequestPrefixLength = 2, RequestSuffixLength = 1, ReplyPrefix = new byte[] { 0xA1, 0xA2 }, ReplySuffix = new byte[] { 0xC1 } })
            using (ModbusClient client = new ModbusClient(new IPEndPoint(IPAddress.Loopback, standIn.Port)))
            {
                byte[] prefix = null, suffix = null;
                client.InterceptorPrefixReceived += (s, e) => prefix = e.AdditionalData;
                client.InterceptorSuffixReceived += (s, e) => suffix = e.AdditionalData;
                client.ProtocolInterceptor = new Wrapper();
                standIn.SetReply(249, new byte[] { 0x03, 0x00, 0x02 }, 0x03, 0x00, 0x02, 0x00, 0x00, 0x04, 0x09);

                InFrameDelay delay = new XGateSettingsExecutor(client).GetInFrameDelay();

                Assert.Equal(9, delay.AfterSent);
                ReceivedFrame frame = standIn.Received.Single();
                Assert.Equal(new byte[] { 0xAA, 12 }, frame.Prefix);
                Assert.Equal(new byte[] { 0xCC }, frame.Suffix);
                Assert.Equal(new byte[] { 0xA1, 0xA2 }, prefix);
                Assert.Equal(new byte[] { 0xC1 }, suffix);
            }

            // An RTU reply whose suffix comes in the same burst as the frame.
            using (DeviceStandIn standIn = new DeviceStandIn(Framing.Rtu) { RequestPrefixLength = 2, RequestSuffixLength = 1, ReplyPrefix = new byte[] { 0xA1, 0xA2 }, ReplySuffix = new byte[] { 0xC1 } })
            using (TcpTransparentClient client = new TcpTransparentClient(new IPEndPoint(IPAddress.Loopback, standIn.Port)))
            {
                byte[] suffix = null;
                client.InterceptorSuffixReceived += (s, e) => suffix = e.AdditionalData;
                client.ProtocolInterceptor = new Wrapper();
                standIn.SetReply(3, new byte[] { 0x03, 0x00, 0x00, 0x00, 0x0E }, 0x03, 0x04, 0x01, 0xF4, 0x00, 0xC8);

                Assert.Equal(500, client.Execute(3, new SensorValues.SensorValueProtocol()).Humidity);
                Assert.Equal(new byte[] { 0xC1 }, suffix);
                Assert.Equal(new byte[] { 0xCC }, standIn.Received.Single().Suffix);
            }
        }

        [Fact]
        public void WifiModuleIsConfiguredAndRebootedAndARefusedStepFails()
        {
            using (WifiModuleStandIn module = new WifiModuleStandIn(WifiXGateConfigExecutor.DefaultPort) { Password = "old" })
            {
                WifiXGateConfigEntity entity = new WifiXGateConfigEntity
                {
                    OldIP = "127.0.0.1",
                    ApSsid = "net",
                    ApSecurityType = WifiSecurityType.WPA2_PSK,
                    ApEncryptionType = WifiEncryptionType.AES,
                    ApPassword = "appass",
                    NewIP = "10.1.1.5",
                    Mask = "255.255.255.0",
                    Gateway = "10.1.1.1",
                    OldPassword = "old",
                    NewPassword = "new",
                };
                WifiXGateConfigExecutor executor = new WifiXGateConfigExecutor();

                // The r1 reply carries the device password: it stays out of the text log.
                DefaultTextFileLogger logger = (DefaultTextFileLogger)Logger.Instance;
                string directory = logger.Directory;
                logger.Directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                try
                {
                    Assert.True(executor.ConfigAndReboot(entity));
                    Assert.DoesNotContain(module.Mac + ",old", File.ReadAllText(Directory.GetFiles(logger.Directory).Single()));
                }
                finally
                {
                    logger.Directory = directory;
                }
                Assert.Equal(new[] { "HF-A11ASSISTHREAD", "+ok", "r1", "c0,net", "c1,WPA2PSK,AES,appass", "c2,10.1.1.5,255.255.255.0,10.1.1.1", "c3,admin,new", "c5" }, module.Commands);

                Assert.True(executor.Reboot(entity));
                module.Password = "other";
                Assert.False(executor.Reboot(entity));

                module.Refused.Add("c2");
                Assert.False(executor.ConfigAndReboot(entity));
                Assert.Equal("r0", module.Commands.Last());
            }
        }
    }
}
