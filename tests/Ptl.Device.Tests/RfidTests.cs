using System.Collections.Generic;
using Xunit;

namespace Ptl.Device.Tests
{
    public class RfidTests
    {
        private static readonly byte[] ReadTwo = { 0x03, 0x01, 0x02, 0x00, 0x0B };

        [Fact]
        public void ReadOnceAndCollectingReportTheTagsUntilTheReadIsCancelled()
        {
            Rfid device = new Rfid { Address = 8, MinorType = PtlRfidType.T2 };
            using (XGateRun run = new XGateRun(device))
            {
                List<RfidReadEventargs> reads = new List<RfidReadEventargs>();
                device.Readed += (s, e) => { lock (reads) reads.Add(e); };
                run.StandIn.SetReply(8, ReadTwo, 0x03, 0x04, (byte)'A', (byte)'B', (byte)'C', 0x00);
                run.Gate.StartUnicastCommandQueue();

                device.Read(false, 1, 2);
                Assert.True(XGateRun.Until(() => reads.Count == 1));
                Assert.Equal(new[] { "AB", "C*" }, reads[0].Result);
                Assert.Equal(new byte[] { (byte)'A', (byte)'B', (byte)'C', 0x00 }, reads[0].Data);

                device.Read(true, 1, 2);
                Assert.True(XGateRun.Until(() => reads.Count >= 4));
                device.ClearCommand(1, 2);
                Assert.True(XGateRun.Until(() => device.CommandCount == 0));
                int count = run.StandIn.Count(8, ReadTwo);
                System.Threading.Thread.Sleep(300);
                Assert.Equal(count, run.StandIn.Count(8, ReadTwo));

                // A byte past the last whole tag block is left out of the tags.
                run.StandIn.SetReply(8, ReadTwo, 0x03, 0x05, (byte)'A', (byte)'B', (byte)'C', 0x00, (byte)'D');
                int before = reads.Count;
                device.Read(false, 1, 2);
                Assert.True(XGateRun.Until(() => reads.Count == before + 1));
                Assert.Equal(new[] { "AB", "C*" }, reads[before].Result);
            }
        }

        [Fact]
        public void SettingsAreWrittenAndTheHRDLengthReadBack()
        {
            Rfid device = new Rfid { Address = 8, MinorType = PtlRfidType.T2 };
            using (XGateRun run = new XGateRun(device))
            {
                byte? length = null;
                device.ReadHRDLengthFinish += (s, e) => length = e.Length;
                run.StandIn.SetReply(8, new byte[] { 0x03, 0x00, 0x01, 0x00, 0x0A }, 0x03, 0x02, 0x00, 0x0C);
                run.Gate.StartUnicastCommandQueue();

                device.ClearChannel(2, 3);
                Assert.True(run.StandIn.WaitFor(8, new byte[] { 0x10, 0x02, 0x03, 0x00, 0x00, 0x0B, 0x00 }));
                device.WriteRfidEPC("E1");
                Assert.True(run.StandIn.WaitFor(8, new byte[] { 0x10, 0x00, 0x00, 0x00, 0x30, 0x00, 0x01, (byte)'E', (byte)'1' }));
                device.WriteRfidChannel("10000000000000000000000000000011");
                Assert.True(run.StandIn.WaitFor(8, new byte[] { 0x10, 0x00, 0x00, 0x00, 0x30, 0x00, 0x03, 0x80, 0x00, 0x00, 0x03 }));
                device.WriteHRDLength(4);
                Assert.True(run.StandIn.WaitFor(8, new byte[] { 0x06, 0x00, 0xB1, 0x00, 0x04 }));
                device.ReadHRDLength();
                Assert.True(XGateRun.Until(() => length == 0x0C));
            }
        }
    }
}
