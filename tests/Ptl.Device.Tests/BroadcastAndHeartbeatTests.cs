using Ptl.Device.Communication;
using Ptl.Device.Communication.Command;
using Xunit;

namespace Ptl.Device.Tests
{
    public class BroadcastAndHeartbeatTests
    {
        private static readonly byte[] Heartbeat = { 0x03, 0x00, 0x00, 0x00, 0x01 };

        [Fact]
        public void BroadcasterSendsEachSettingToTheBroadcastAddress()
        {
            using (XGateRun run = new XGateRun())
            {
                Broadcaster broadcaster = run.Gate.Broadcaster;
                run.StandIn.SetReply(0, new byte[] { 0x05, 0x00, 0x09 }, 0x05, 0x00, 0x09, 0xFF, 0x00);
                run.StandIn.SetReply(7, Heartbeat, 0x03, 0x00);

                broadcaster.SetAddressZero();
                broadcaster.SuggestAddress(8);
                Assert.True(broadcaster.SetXIOPortAddress(9));
                Assert.True(broadcaster.CollectSuggestAddress(7));
                broadcaster.ResetCollectAdressTimes();
                broadcaster.SetF1OkColorAfterPress(F1OkColorAfterPress.TextAndGreen);
                broadcaster.SetF2ProgressBarTimeSpan(1000);
                broadcaster.SetF3FnLongPressResult(F3FnLongPressResult.Break);
                broadcaster.SetF4Display900UCommandType(F4Display900UCommandType.Text);
                broadcaster.SetF5OkColorBeforePress(new F5OkColorBeforePress(F5OkColorWithDisplay.Blue, F5OkColorWithoutDisplay.Red));
                broadcaster.SetF6TouchSensitivity(3);
                broadcaster.SetF7InfraredDistanceSensitivity(4);
                broadcaster.SetF8BeepAndOkButtonUsability(new F8BeepAndOkButtonUsability { BeepEnabled = true, OkButtonEnabled = true });
                broadcaster.SetF9InfraredTimeSensitivities(new F9InfraredTimeSensitivities { EnterSensitivity = 1, LeaveSensitivity = 2 });
                broadcaster.DisplayAll(DisplayAllTextType.F9InfraredTimeSensitivities);
                broadcaster.ClearAll();
                broadcaster.SetEPCLength(12);
                broadcaster.SetHRDLength(5);

                byte[][] expected =
                {
                    new byte[] { 0x05, 0x00, 0x00, 0xFF, 0x00 },
                    new byte[] { 0x05, 0x00, 0x08, 0xFF, 0x00 },
                    new byte[] { 0x05, 0x00, 0x09, 0xFF, 0x00 },
                    new byte[] { 0x06, 0x00, 0xF1, 0x00, 0x12 },
                    new byte[] { 0x06, 0x00, 0xF2, 0x03, 0xE8 },
                    new byte[] { 0x06, 0x00, 0xF3, 0x00, 0x01 },
                    new byte[] { 0x06, 0x00, 0xF4, 0x00, 0x01 },
                    new byte[] { 0x06, 0x00, 0xF5, 0x00, 0x31 },
                    new byte[] { 0x06, 0x00, 0xF6, 0x00, 0x03 },
                    new byte[] { 0x06, 0x00, 0xF7, 0x00, 0x04 },
                    new byte[] { 0x06, 0x00, 0xF8, 0x00, 0x03 },
                    new byte[] { 0x06, 0x00, 0xF9, 0x01, 0x02 },
                    new byte[] { 0x06, 0x00, 0xE0, 0x27, 0x19 },
                    new byte[] { 0x10, 0x00, 0x00, 0x00, 0x00, 0x0A, 0x00 },
                    new byte[] { 0x06, 0x00, 0x30, 0x00, 0x0C },
                    new byte[] { 0x06, 0x00, 0xB1, 0x00, 0x05 },
                };
                foreach (byte[] frame in expected)
                {
                    Assert.True(run.StandIn.WaitFor(0, frame), System.BitConverter.ToString(frame));
                }
                Assert.Equal(1, run.StandIn.Count(7, Heartbeat));
                Assert.Throws<System.ArgumentNullException>(() => broadcaster.SetF8BeepAndOkButtonUsability(null));
            }
        }

        [Fact]
        public void AddressSetNotAnsweredIsReportedAsNotSet()
        {
            using (XGateRun run = new XGateRun())
            {
                run.StandIn.SetReply(0, new byte[] { 0x05 }, 0x03, 0x00);
                Assert.False(run.Gate.Broadcaster.SetXIOPortAddress(9));
            }
        }

        [Fact]
        public void GatewayKeepAliveReadsTheSerialSettingsOfUnit249()
        {
            using (XGateRun run = new XGateRun())
            {
                run.Gate.HeartBeatTimeSpan = 1;
                run.Gate.StartUnicastCommandQueue();
                run.Gate.EnableHeartBeat = true;
                try
                {
                    Assert.True(run.StandIn.WaitFor(249, new byte[] { 0x03, 0x00, 0x01, 0x00, 0x00 }, 3000));
                }
                finally
                {
                    run.Gate.EnableHeartBeat = false;
                }
            }
        }

        [Fact]
        public void HeartbeatGeneratorKeepsAHeartbeatOnEveryIdleDevice()
        {
            Ptl600U first = new Ptl600U(1);
            Ptl900U second = new Ptl900U(2);
            using (XGateRun run = new XGateRun(first, second))
            {
                InstallProject project = new InstallProject();
                project.XGates.AddOrUpdate(run.Gate);
                HeartbeatGenerator generator = project.HeartbeatGenerator;
                generator.HeartBeatTimeSpan = 1;
                run.Gate.StartUnicastCommandQueue();
                generator.Start();
                try
                {
                    Assert.True(XGateRun.Until(() => run.StandIn.Count(1, Heartbeat) >= 2 && run.StandIn.Count(2, Heartbeat) >= 2, 5000));
                }
                finally
                {
                    generator.Stop();
                }
            }
        }
    }
}
