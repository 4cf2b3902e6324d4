using System.Collections.Generic;
using System.Linq;
using Ptl.Device.Communication.Command;
using Xunit;

namespace Ptl.Device.Tests
{
    public class LightBarTests
    {
        private static readonly byte[] BarFrame = { 0x10, 0x00, 0x00, 0x00, 0x20 };

        [Fact]
        public void PickBarShowsSegmentsWithCountsAndClearsThem()
        {
            PtlPickBar device = new PtlPickBar(13);
            using (XGateRun run = new XGateRun(device))
            {
                run.Gate.StartUnicastCommandQueue();
                device.Display(2, LightColor.Red, 258);
                Assert.True(run.StandIn.WaitFor(13, BarFrame));
                byte[] frame = run.StandIn.Received.Last(f => f.Unit == 13).Pdu;
                Assert.Equal(7 + 5 * device.LightsCount, frame.Length);
                Assert.Equal(new byte[] { (byte)LightColor.Red, 0x00, 0x00, 0x01, 0x02 }, frame.Skip(7 + 5 * 2).Take(5));
                Assert.True(XGateRun.Until(() => device.CurrentAppearance.LightCounts[2] == 258));

                device.Clear(2);
                Assert.True(XGateRun.Until(() => device.CurrentAppearance.LightCounts[2] == 0 && device.CommandCount == 0));
            }
        }

        [Fact]
        public void TeraShowsAListShorterThanTheBarAndClearsIt()
        {
            PtlTera device = new PtlTera(14);
            using (XGateRun run = new XGateRun(device))
            {
                run.Gate.StartUnicastCommandQueue();
                device.Display(7, LightColor.Cyan);
                Assert.True(XGateRun.Until(() => device.CurrentAppearance.LightModes[7].Color == LightColor.Cyan));

                device.Display(new List<LightColor> { LightColor.Green, LightColor.Blue });
                Assert.True(XGateRun.Until(() => run.StandIn.Count(14, BarFrame) == 2));
                byte[] frame = run.StandIn.Received.Last(f => f.Unit == 14).Pdu;
                Assert.Equal(7 + device.LightsCount, frame.Length);
                Assert.Equal(new[] { (byte)LightColor.Green, (byte)LightColor.Blue, LightMode.Default.ToByte() }, frame.Skip(7).Take(3));
                Assert.Equal(LightMode.Default.ToByte(), frame[7 + 7]);
                Assert.True(XGateRun.Until(() => device.CommandCount == 0));
                Assert.Equal(LightMode.Default.ToByte(), device.CurrentAppearance.LightModes[7].ToByte());

                device.Clear();
                Assert.True(run.StandIn.WaitFor(14, new byte[] { 0x10, 0x00, 0x00, 0x00, 0x00, 0x0A, 0x00 }));
            }
        }

        [Fact]
        public void TeraSensorReportsSlotChangesAfterItsFirstRead()
        {
            PtlTeraSensor device = new PtlTeraSensor(15) { MinorType = PtlTeraSensorType.T1, EnableCollect = true };
            using (XGateRun run = new XGateRun(device))
            {
                List<PtlTeraSensorStatusEventArgs> changes = new List<PtlTeraSensorStatusEventArgs>();
                device.StatusChanged += (s, e) => changes.Add(e);
                byte[] query = { 0x03, 0x00, 0x00, 0x00, 0x03 };
                byte[] empty = new byte[] { 0x03, 0x0D }.Concat(new byte[13]).ToArray();
                run.StandIn.SetReply(15, query, empty);
                run.Gate.StartUnicastCommandQueue();

                Assert.True(XGateRun.Until(() => !string.IsNullOrEmpty(device.GetCollectResult())));
                byte[] occupied = (byte[])empty.Clone();
                occupied[2] = 0x04;
                run.StandIn.SetReply(15, query, occupied);
                Assert.True(XGateRun.Until(() => changes.Count > 0));
                Assert.Equal(2, changes[0].Index);
                Assert.Equal(PtlTeraSensorStatus.ZeroToOne, changes[0].PtlTeraSensorStatus);
                Assert.Equal(1, device.GetCurrentStatus()[2]);

                device.Display(0, LightColor.Red);
                Assert.True(run.StandIn.WaitFor(15, BarFrame));
            }
        }
    }
}
