using System.Collections.Generic;
using System.Linq;
using System.Net;
using Ptl.Device.Communication.Command;
using Ptl.Device.StandIn;
using Xunit;

namespace Ptl.Device.Tests
{
    public class Ptl900UTests
    {
        private static readonly byte[] KeyQuery = { 0x03, 0x00, 0x00, 0x00, 0x03 };
        private static readonly byte[] ButtonQuery = { 0x03, 0x00, 0x03, 0x00, 0x03 };
        private static readonly byte[] Clear = { 0x10, 0x00, 0x00, 0x00, 0x00, 0x0A, 0x00 };

        [Fact]
        public void DisplayedItemIsConfirmedWithTheQuantityTheOperatorKeyedIn()
        {
            Ptl900U device = new Ptl900U(2);
            using (XGateRun run = new XGateRun(device))
            {
                Ptl900UPressedEventArgs pressed = null;
                device.Pressed += (s, e) => pressed = e;
                run.Gate.StartUnicastCommandQueue();
                Display900UItem item = new Display900UItem { Count = 7 };

                device.Display(new[] { item }, LightColor.Green, true);
                Assert.True(run.StandIn.WaitFor(2, KeyQuery));
                byte[] display = run.StandIn.Received.First(f => f.Pdu[0] == 0x10).Pdu;
                Assert.Equal(new byte[] { 0x00, 0x07 }, display.Skip(11).Take(2));
                Assert.Null(pressed);

                run.StandIn.SetReply(2, KeyQuery, 0x03, 0x04, 0x00, 0x01, 0x00, 0x05);
                Assert.True(XGateRun.Until(() => pressed != null));
                Assert.Equal(5, pressed.ResultByItem[item]);
                Assert.False(pressed.FnLongPressed);
                Assert.True(run.StandIn.WaitFor(2, Clear));
            }
        }

        [Fact]
        public void CancelOnTheDeviceDropsTheItemsAndRaisesCancelled()
        {
            Ptl900U device = new Ptl900U(2);
            using (XGateRun run = new XGateRun(device))
            {
                int cancelled = 0, pressed = 0;
                device.Cancelled += (s, e) => cancelled++;
                device.Pressed += (s, e) => pressed++;
                run.StandIn.SetReply(2, KeyQuery, 0x03, 0x02, 0x00, 0x20);
                run.Gate.StartUnicastCommandQueue();

                device.Display(new[] { new Display900UItem { Count = 1 } }, LightColor.Red, true);
                Assert.True(XGateRun.Until(() => cancelled == 1));
                Assert.True(run.StandIn.WaitFor(2, Clear));
                Assert.Equal(0, pressed);
            }
        }

        [Fact]
        public void FnLongPressRaisesFnPressedAndMarksThePressedResult()
        {
            Ptl900U device = new Ptl900U(2);
            using (XGateRun run = new XGateRun(device))
            {
                Ptl900UPressedEventArgs pressed = null;
                int fn = 0;
                device.Pressed += (s, e) => pressed = e;
                device.FnPressed += (s, e) => fn++;
                run.StandIn.SetReply(2, KeyQuery, 0x03, 0x04, 0x00, 0x11, 0x00, 0x03);
                run.Gate.StartUnicastCommandQueue();

                device.Display(new[] { new Display900UItem { Count = 3 } }, LightColor.Blue, true);
                Assert.True(XGateRun.Until(() => pressed != null && fn == 1));
                Assert.True(pressed.FnLongPressed);
            }
        }

        [Fact]
        public void KeysPressedWithNothingDisplayedRaiseTheirOwnEvents()
        {
            Ptl900U device = new Ptl900U(3);
            using (XGateRun run = new XGateRun(device))
            {
                int ok = 0, fn = 0;
                device.PressedWithoutDisplay += (s, e) => ok++;
                device.FnPressedWithoutDisplay += (s, e) => fn++;
                device.EnableCollectWithoutDisplay = true;
                run.StandIn.SetReply(3, ButtonQuery, 0x03, 0x01);
                run.Gate.StartUnicastCommandQueue();

                Assert.True(XGateRun.Until(() => ok > 0));
                Assert.True(run.StandIn.WaitFor(3, new byte[] { 0x06, 0x00, 0x10, 0x00, 0x00 }));
                run.StandIn.SetReply(3, ButtonQuery, 0x03, 0x10);
                Assert.True(XGateRun.Until(() => fn > 0));
            }
        }

        [Fact]
        public void QRCodeTextGoesOutAsSurfaceText()
        {
            Ptl900U device = new Ptl900U(2);
            using (XGateRun run = new XGateRun(device))
            {
                run.Gate.StartUnicastCommandQueue();
                device.DisplayQRCode("QR1");
                byte[] expected = { 0x10, 0x00, 0x00, 0x00, 0x01, 0x04, 0x05, (byte)'Q', (byte)'R', (byte)'1' };
                Assert.True(run.StandIn.WaitFor(2, expected));
            }
        }

        [Fact]
        public void MulticastDisplayAndClearReachTheDevicesInOneFrame()
        {
            Ptl900U first = new Ptl900U(4), second = new Ptl900U(5);
            using (XGateRun run = new XGateRun(first, second))
            {
                run.Gate.StartUnicastCommandQueue();
                run.Bus.MulticastDisplay900U(new List<byte> { 4, 5 }, Ptl900UType.P24, new Display900UItem { Count = 9 }, LightMode.Default);
                Assert.True(run.StandIn.WaitFor(0xF8, new byte[] { 0x00, 0x02, 0x04, 0x05, 0x10 }));

                run.Bus.MulticastClear900U(new List<byte> { 4, 5 });
                Assert.True(run.StandIn.WaitFor(0xF8, new byte[] { 0x00, 0x02, 0x04, 0x05 }.Concat(Clear).ToArray()));
                Assert.True(run.StandIn.WaitFor(4, Clear) && run.StandIn.WaitFor(5, Clear));
            }
        }

        [Fact]
        public void MulticastDisplayFallsBackToSingleDisplaysWhenTheFrameCannotGoOut()
        {
            int port = XGateRun.FreePort();
            Ptl900U device = new Ptl900U(4);
            XGate gate = new XGate(new IPEndPoint(IPAddress.Loopback, port), 1);
            gate.Buses[0].Devices.AddOrUpdate(device);
            gate.StartUnicastCommandQueue();
            try
            {
                gate.Buses[0].MulticastDisplay900U(new List<byte> { 4 }, Ptl900UType.P24, new Display900UItem { Count = 6 }, LightMode.Default);
                Assert.True(XGateRun.Until(() => device.CommandCount >= 2));

                using (DeviceStandIn standIn = new DeviceStandIn(Framing.ModbusTcp, port))
                {
                    Assert.True(standIn.WaitFor(4, Clear, 10000));
                    Assert.True(standIn.WaitFor(4, new byte[] { 0x10, 0x00, 0x00, 0x00, 0x00 }, 10000));
                    Assert.Equal(0, standIn.Count(0xF8));
                }
            }
            finally
            {
                gate.StopUnicastCommandQueue(true);
                gate.Dispose();
            }
        }
    }
}
