using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using Ptl.Device.Communication.Command;
using Ptl.Device.Communication.XGateSettings;
using Xunit;

namespace Ptl.Device.Tests
{
    public class XGateTests
    {
        private const byte XGateUnit = 249;

        [Fact]
        public void OwnLightIsShownClearedRefreshedAndInitializedAtUnit249()
        {
            using (XGateRun run = new XGateRun())
            {
                int changes = 0;
                run.Gate.AppearanceChanged += (s, e) => changes++;
                run.Gate.EnableLight = true;
                run.Gate.StartUnicastCommandQueue();

                LightMode red = new LightMode { Color = LightColor.Red };
                run.Gate.DisplayLight(red);
                Assert.True(run.StandIn.WaitFor(XGateUnit, new byte[] { 0x06, 0x00, 0x01, 0x00, red.ToByte() }));
                // changes == 1 proves a single display raised AppearanceChanged once; the frame
                // arrives before CurrentAppearance updates, hence the polling.
                Assert.True(XGateRun.Until(() => run.Gate.CurrentAppearance.Light.Color == LightColor.Red && changes == 1));

                run.Gate.Refresh();
                // Refresh resends the light already shown, so the identical red frame is now
                // counted twice.
                Assert.True(XGateRun.Until(() => run.StandIn.Count(XGateUnit, 0x06, 0x00, 0x01, 0x00, red.ToByte()) == 2));

                run.Gate.ClearLight();
                // The clear raises the second AppearanceChanged, taking the count from 1 to 2.
                Assert.True(XGateRun.Until(() => run.Gate.CurrentAppearance.Light.Color == LightColor.Off && changes == 2));
                run.Gate.DisplayLight(red);
                run.Gate.Initialize();
                // Frames ending in 0x00 must reach two in total, so Initialize sends one more
                // after red was shown again.
                Assert.True(XGateRun.Until(() => run.StandIn.Count(XGateUnit, 0x06, 0x00, 0x01, 0x00, 0x00) == 2));
            }
        }

        [Fact]
        public void OutputPortsAreSetAndClearedWithTheirAppearance()
        {
            using (XGateRun run = new XGateRun())
            {
                // Two output ports make index 1 valid for the calls below.
                run.Gate.OutputPortsCount = 2;
                run.Gate.StartUnicastCommandQueue();

                run.Gate.DisplayOutputPort(1, LightOnOffPeriod.Period500, LightOnOffRatio.RatioP1V1);
                // Period and ratio fold into the last byte, expected as 0x20 | 16 | 1 = 0x31.
                Assert.True(run.StandIn.WaitFor(XGateUnit, new byte[] { 0x06, 0x00, 0x03, 0x01, 0x20 | 16 | 1 }));
                Assert.True(XGateRun.Until(() => run.Gate.CurrentAppearance.OutputPortStatuses[1].ON));

                run.Gate.ClearOutputPort(1);
                Assert.True(run.StandIn.WaitFor(XGateUnit, new byte[] { 0x06, 0x00, 0x03, 0x01, 0x00 }));
                // Clearing sends a zero last byte for the same port and turns its ON status back
                // off.
                Assert.True(XGateRun.Until(() => !run.Gate.CurrentAppearance.OutputPortStatuses[1].ON));
            }
        }

        [Fact]
        public void InputPortEdgeIsReportedAndItsLatchCleared()
        {
            using (XGateRun run = new XGateRun())
            {
                List<XGateInputPortStatusChangedEventArgs> changes = new List<XGateInputPortStatusChangedEventArgs>();
                run.Gate.InputPortStatusChanged += (s, e) => changes.Add(e);
                run.Gate.InputPortsCount = 1;
                run.Gate.EnableCollectInputPorts = true;
                // A 10 ms collect period makes polls frequent, so the reply switch below is seen
                // quickly.
                run.Gate.InputPortCollectPeriod = 10;
                run.StandIn.SetReply(XGateUnit, new byte[] { 0x06, 0x00, 0x02 }, 0x06, 0x00, 0x02, 0x00, 0x00, 0x00);
                run.Gate.StartUnicastCommandQueue();

                // The first poll of a low input reports InitiallyLow rather than an edge.
                Assert.True(XGateRun.Until(() => run.Gate.GetInputPortStatus(0) == InputPortStatus.InitiallyLow));
                // Changing only the last reply byte from 0 to 1 simulates the input going high.
                run.StandIn.SetReply(XGateUnit, new byte[] { 0x06, 0x00, 0x02 }, 0x06, 0x00, 0x02, 0x00, 0x00, 0x01);
                // Seeing the edge, the gate sends this frame to clear the port's latch, and the
                // status is read afterwards.
                Assert.True(run.StandIn.WaitFor(XGateUnit, new byte[] { 0x06, 0x00, 0x04, 0x00, 0x00 }));
                Assert.Equal(InputPortStatus.LowToHigh, run.Gate.GetInputPortStatuses()[0]);
                // Only the first two events are compared, because polling keeps running and may
                // add more.
                Assert.Equal(new[] { InputPortStatus.InitiallyLow, InputPortStatus.LowToHigh }, changes.Select(c => c.Status).Take(2).ToArray());
                // Port 1 is outside InputPortsCount = 1, so its status is null.
                Assert.Null(run.Gate.GetInputPortStatus(1));
            }
        }

        [Fact]
        public void SettingsExecutorReadsAndWritesEverySetting()
        {
            using (XGateRun run = new XGateRun())
            {
                XGateSettingsExecutor settings = run.Gate.SettingsExecutor;
                var s = run.StandIn;
                // Replies are keyed by their first three request bytes; every read uses 0x03 and
                // the matching write uses 0x10 with the same address.
                s.SetReply(XGateUnit, new byte[] { 0x03, 0x00, 0x01 }, 0x03, 0x00, 0x01, 0x00, 0x00, 0x00, 0x00, 0x96, 0x00, 0x02, 0x01, 0x08);
                s.SetReply(XGateUnit, new byte[] { 0x03, 0x00, 0x02 }, 0x03, 0x00, 0x02, 0x00, 0x00, 0x05, 0x06);
                s.SetReply(XGateUnit, new byte[] { 0x03, 0x00, 0x03 }, 0x03, 0x00, 0x03, 0x00, 0x00, 0x06, 0x01, 0xF6, 127, 0, 0, 1);
                s.SetReply(XGateUnit, new byte[] { 0x03, 0x00, 0x04 }, 0x03, 0x00, 0x04, 0x00, 0x02, 0x02, 0x07, 0x08);
                s.SetReply(XGateUnit, new byte[] { 0x10, 0x00, 0xA0 }, 0x10, 0x00, 0xA0, 0x00, 0x01, 0x80);
                s.SetReply(XGateUnit, new byte[] { 0x03, 0x00, 0x05 }, 0x03, 0x00, 0x05, 0x00, 0x00, 0x30, 0x02, (byte)'A', (byte)'P');
                // Length 27 = five header bytes + four 4-byte address groups + six MAC bytes, the
                // first group and the MAC being asserted below.
                byte[] network = { 0x03, 0x00, 0x06, 0x00, 0x00, 10, 0, 0, 2, 255, 255, 255, 0, 10, 0, 0, 1, 8, 8, 8, 8, 1, 2, 3, 4, 5, 6 };
                s.SetReply(XGateUnit, new byte[] { 0x03, 0x00, 0x06 }, network);
                s.SetReply(XGateUnit, new byte[] { 0x03, 0x00, 0x07 }, new byte[] { 0x03, 0x00, 0x07, 0x00, 0x00 }.Concat(System.Text.Encoding.UTF8.GetBytes("net_ssidpwd.h;#define _PASSWORD ,secret;#define _FILE_OFFSET")).ToArray());

                SerialPortSettings port = settings.GetSerialPortSettings();
                Assert.Equal(38400, port.BaudRate);
                Assert.Equal(Parity.Even, port.Parity);
                Assert.Equal(8, port.DataBits);
                // Writing back what was read must send the read payload unchanged under 0x10,
                // which the next assert checks byte for byte.
                settings.SetSerialPortSettings(port);
                Assert.True(s.WaitFor(XGateUnit, new byte[] { 0x10, 0x00, 0x01, 0x00, 0x00, 0x00, 0x00, 0x96, 0x00, 0x02, 0x01, 0x08 }));

                InFrameDelay delay = settings.GetInFrameDelay();
                Assert.Equal(5, delay.AfterReceived);
                settings.SetInFrameDelay(delay);
                Assert.True(s.WaitFor(XGateUnit, new byte[] { 0x10, 0x00, 0x02, 0x00, 0x00, 0x05, 0x06 }));

                CommunicationSecurity security = settings.GetCommunicationSecurity();
                // The two bytes 0x01, 0xF6 give 0x01F6 = 502.
                Assert.Equal(502, security.Port);
                Assert.Equal(new[] { "127.0.0.1" }, security.HostIPs);
                settings.SetCommunicationSecurity(security);
                Assert.True(s.WaitFor(XGateUnit, new byte[] { 0x10, 0x00, 0x03, 0x00, 0x00, 0x06, 0x01, 0xF6, 127, 0, 0, 1 }));

                // The argument 2 matches the 0x00, 0x02 in the reply, which carries two addresses,
                // 7 and 8.
                DeviceAddressRange range = settings.GetDeviceAddressRange(2);
                Assert.Equal(new byte[] { 7, 8 }, range.Addresses);
                settings.SetDeviceAddressRange(range);
                Assert.True(s.WaitFor(XGateUnit, new byte[] { 0x10, 0x00, 0x04, 0x00, 0x02, 0x02, 0x07, 0x08 }));

                DevicesOnlineStatus online = settings.QueryDevicesOnlineStatus(new byte[] { 7, 8 });
                Assert.Equal(new byte[] { 7 }, online.OnlineAddresses);
                Assert.Equal(new byte[] { 8 }, online.OfflineAddresses);

                APAndRSSI ap = settings.QueryAPAndRSSI();
                Assert.Equal("AP", ap.AP);
                Assert.Equal(0x30, ap.RSSI);

                DgiotStatic wired = settings.DoReadDgiotStatic();
                Assert.Equal("10.0.0.2", wired.IP);
                Assert.Equal("01-02-03-04-05-06", wired.MAC);
                settings.DoWriteDgiotStatic(wired);
                Assert.True(s.WaitFor(XGateUnit, new byte[] { 0x10, 0x00, 0x06, 0x00, 0x00, 10, 0, 0, 2 }));
                // The same static data is written under 0x08 instead of 0x06, with identical
                // leading bytes.
                settings.DoWriteDgiotWifiStatic(wired);
                Assert.True(s.WaitFor(XGateUnit, new byte[] { 0x10, 0x00, 0x08, 0x00, 0x00, 10, 0, 0, 2 }));

                DgiotWifi wifi = settings.DoReadDgiotWifi();
                Assert.Equal("net", wifi.SSID);
                Assert.Equal("secret", wifi.PWD);
                settings.DoWriteDgiotWifi(wifi);
                // The written frame starts with the SSID bytes followed by a zero byte.
                Assert.True(s.WaitFor(XGateUnit, new byte[] { 0x10, 0x00, 0x07, 0x00, 0x00, (byte)'n', (byte)'e', (byte)'t', 0 }));

                // Short answers: the wifi-static read wants exactly 27 bytes and stays empty, and the
                // serial settings read runs past the end of the reply.
                Assert.Null(settings.DoReadDgiotWifiStatic().IP);
                // A bare three-byte header replaces the full serial reply for the last read.
                s.SetReply(XGateUnit, new byte[] { 0x03, 0x00, 0x01 }, 0x03, 0x00, 0x01);
                Assert.Throws<System.IndexOutOfRangeException>(() => settings.GetSerialPortSettings());
            }
        }

        [Fact]
        public void RebootSendsTheCommandThenConnectsAgain()
        {
            using (XGateRun run = new XGateRun())
            {
                // AfterSent is the second delay byte, so 0x02 here gives 2, just as 0x05 in the
                // first byte gave AfterReceived 5 above.
                run.StandIn.SetReply(XGateUnit, new byte[] { 0x03, 0x00, 0x02 }, 0x03, 0x00, 0x02, 0x00, 0x00, 0x01, 0x02);
                run.Gate.SettingsExecutor.Reboot();
                Assert.True(run.StandIn.WaitFor(XGateUnit, new byte[] { 0x06, 0x00, 0xA0, 0x00, 0x00 }));
                // Two connections show the gate opened a new socket after sending reboot, and the
                // following read travels over it.
                Assert.Equal(2, run.StandIn.Connections);
                Assert.Equal(2, run.Gate.SettingsExecutor.GetInFrameDelay().AfterSent);
            }
        }
    }
}
