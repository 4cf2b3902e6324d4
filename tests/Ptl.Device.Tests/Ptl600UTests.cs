using System.Linq;
using Ptl.Device.Communication.Command;
using Xunit;

namespace Ptl.Device.Tests
{
    public class Ptl600UTests
    {
        private static readonly byte[] StateQuery = { 0x03, 0x00, 0x00, 0x00, 0x03 };
        private static readonly byte[] ButtonClear = { 0x06, 0x00, 0x10, 0x00, 0x00 };

        [Fact]
        public void DisplayShowsTextThenRaisesPressedAfterTheOkKey()
        {
            Ptl600U device = new Ptl600U(1);
            using (XGateRun run = new XGateRun(device))
            {
                int pressed = 0;
                device.Pressed += (s, e) => pressed++;
                run.StandIn.SetReply(1, StateQuery, 0x03, 0x01, 0x00);
                run.Gate.StartUnicastCommandQueue();

                device.Display("AB", LightColor.Green, true);
                Assert.True(run.StandIn.WaitFor(1, StateQuery));
                Assert.Equal(0, pressed);
                byte[] display = run.StandIn.Received.First(f => f.Pdu[0] == 0x10).Pdu;
                Assert.Equal(new byte[] { 0x10, 0x00, 0x01, 0x00, 0x00 }, display.Take(5));
                Assert.Equal(new byte[] { 2, (byte)'A', (byte)'B' }, display.Skip(display.Length - 3));

                run.StandIn.SetReply(1, StateQuery, 0x03, 0x01, 0x01);
                Assert.True(XGateRun.Until(() => pressed == 1));
                Assert.True(XGateRun.Until(() => run.StandIn.Count(1, ButtonClear) >= 2 && device.CommandCount == 0));
                Assert.Equal("AB", device.CurrentAppearance.Text);
            }
        }
    }
}
