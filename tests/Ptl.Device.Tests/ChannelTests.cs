using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Command;
using Ptl.Device.Log;
using Xunit;

namespace Ptl.Device.Tests
{
    public class ChannelTests
    {
        private static readonly byte[] StateQuery = { 0x03, 0x00, 0x00, 0x00, 0x03 };

        [Fact]
        public void ChannelReportsTheMissingGatewayThenDeviceErrorsUntilTheDeviceAnswers()
        {
            int port = XGateRun.FreePort();
            Ptl600U device = new Ptl600U(1);
            XGate gate = new XGate(new IPEndPoint(IPAddress.Loopback, port), 1);
            gate.Buses[0].Devices.AddOrUpdate(device);
            int connectionErrors = 0, deviceErrors = 0, connectedChanges = 0;
            gate.Buses[0].CommunicationClientConnectionError += (s, e) => connectionErrors++;
            gate.Buses[0].CommunicationClientConnectedChanged += (s, e) => connectedChanges++;
            device.Error += (s, e) => deviceErrors++;
            device.Display("X", LightColor.Red);
            gate.StartUnicastCommandQueue();
            try
            {
                Assert.True(XGateRun.Until(() => connectionErrors > 0));
                Assert.False(gate.Buses[0].CommunicationClient.Connected.Value);
                Assert.Equal(0, deviceErrors);

                using (var standIn = new StandIn.DeviceStandIn(StandIn.Framing.ModbusTcp, port))
                {
                    standIn.SetReply(1, new byte[] { 0x10 }, null);
                    Assert.True(XGateRun.Until(() => deviceErrors > 0 && device.InError == true, 10000));
                    Assert.True(gate.Buses[0].CommunicationClient.Connected.Value);
                    Assert.Equal(2, connectedChanges);

                    standIn.SetReply(1, new byte[] { 0x10 }, 0x10, 0x00);
                    Assert.True(XGateRun.Until(() => device.InError == false && device.CommandCount == 0, 10000));
                }
            }
            finally
            {
                gate.StopUnicastCommandQueue(true);
                gate.Dispose();
            }
        }

        [Fact]
        public void SplitAddressMapperPutsEachBusInItsOwnUnitRange()
        {
            using (StandIn.DeviceStandIn standIn = new StandIn.DeviceStandIn())
            {
                // A throttle below 0 means no sleep between devices.
                XGate gate = new XGate(new IPEndPoint(IPAddress.Loopback, standIn.Port), 2, 1000, 500, 500, -1, DefaultRS485AddressMapper.SplittedBy50);
                Ptl600U device = new Ptl600U(3);
                gate.Buses[1].Devices.AddOrUpdate(device);
                gate.StartUnicastCommandQueue();
                try
                {
                    device.Display("M", LightColor.Red);
                    Assert.True(XGateRun.Until(() => device.CommandCount == 0));
                    device.Display("N", LightColor.Red);
                    Assert.True(XGateRun.Until(() => device.CommandCount == 0));
                    Assert.True(standIn.Received.All(f => f.Unit == 53));
                }
                finally
                {
                    gate.StopUnicastCommandQueue(true);
                    gate.Dispose();
                }
            }
        }

        [Fact]
        public void LockIsSentAndConfirmedThenInitializeAndRefreshSendTheStateAgain()
        {
            Ptl600U small = new Ptl600U(1);
            Ptl900U large = new Ptl900U(2);
            using (XGateRun run = new XGateRun(small, large))
            {
                int lockChanges = 0;
                large.IsLockedChanged += (s, e) => lockChanges++;
                run.Gate.StartUnicastCommandQueue();

                large.Lock(LockStatus.All);
                Assert.True(run.StandIn.WaitFor(2, new byte[] { 0x06, 0x00, 0x20, 0x00, 0x01 }));
                Assert.True(XGateRun.Until(() => large.IsLocked == LockStatus.All && lockChanges == 1));

                large.Refresh();
                Assert.True(XGateRun.Until(() => run.StandIn.Count(2, 0x06, 0x00, 0x20, 0x00, 0x01) == 2));

                small.Display("AB", LightColor.Blue);
                Assert.True(XGateRun.Until(() => small.CommandCount == 0));
                small.Refresh();
                Assert.True(XGateRun.Until(() => run.StandIn.Received.Count(f => f.Unit == 1 && f.Pdu[0] == 0x10 && f.Pdu.Last() == (byte)'B') == 2));

                small.Initialize();
                large.Initialize();
                Assert.True(XGateRun.Until(() => small.IsLocked == LockStatus.Not && large.IsLocked == LockStatus.Not));
                Assert.True(run.StandIn.WaitFor(1, new byte[] { 0x06, 0x00, 0x10, 0x00, 0x00 }));
                Assert.True(run.StandIn.WaitFor(2, new byte[] { 0x10, 0x00, 0x00, 0x00, 0x00, 0x0A, 0x00 }));
                Assert.True(XGateRun.Until(() => small.CurrentAppearance.Text == string.Empty));
            }
        }

        [Fact]
        public void StatisticsCountEachExchangeAndTheTextLoggerKeepsTheFrames()
        {
            DefaultTextFileLogger logger = (DefaultTextFileLogger)Logger.Instance;
            Ptl600U device = new Ptl600U(1);
            using (XGateRun run = new XGateRun(device))
            {
                int executed = 0;
                device.ExecuteProtocol += (s, e) => executed++;
                run.StandIn.SetReply(1, StateQuery, null);
                run.Gate.StartUnicastCommandQueue();

                device.Display("S", LightColor.Green, true);
                Assert.True(XGateRun.Until(() => device.CommunicationStatistics.TotalFailedCount > 0, 10000));
                // The button clear and the display went through; the key poll did not.
                Assert.Equal(2, device.CommunicationStatistics.TotalSuccessfulCount);
                Assert.Equal(2, executed);

                device.ResetCommunicationStatistics();
                Assert.Equal(0, device.CommunicationStatistics.TotalCount);

                // Two statistics merged into each other at once on two threads.
                CommunicationStatistics first = new CommunicationStatistics(), second = new CommunicationStatistics();
                first.Add(true, TimeSpan.FromMilliseconds(1));
                Task[] merges = { Task.Run(() => { for (int i = 0; i < 20000; i++) first.Merge(second); }), Task.Run(() => { for (int i = 0; i < 20000; i++) second.Merge(first); }) };
                Assert.True(Task.WaitAll(merges, 10000));

                string log = File.ReadAllText(Directory.GetFiles(logger.Directory, "*.log").OrderBy(File.GetLastWriteTime).Last());
                Assert.Contains("00-00-00-06-01-03-00-00-00-03", log);
            }
        }

        [Fact]
        public void HandlersRunOnTheChosenThreadAndTheirExceptionsAreReported()
        {
            Ptl600U device = new Ptl600U(1);
            using (XGateRun run = new XGateRun(device))
            {
                string handlerThread = null;
                Exception reported = null;
                int reports = 0;
                // A report handler that throws is itself reported no further.
                EventHandler<UnhandledEventExceptionEventArgs> onUnhandled = (s, e) =>
                {
                    reported = e.Exception;
                    reports++;
                    throw new InvalidOperationException("report");
                };
                EventSubscriber.UnhandledException += onUnhandled;
                device.AppearanceChanged += (s, e) =>
                {
                    handlerThread = Thread.CurrentThread.Name;
                    throw new InvalidOperationException("handler");
                };
                EventThreadConfiguration.Mode = EventThreadMode.IsolatedThread;
                try
                {
                    run.Gate.StartUnicastCommandQueue();
                    device.Display("T", LightColor.Red);
                    Assert.True(XGateRun.Until(() => reported != null));
                    Assert.Equal("EventDispatch.EventDispatcher", handlerThread);
                    Thread.Sleep(100);
                    Assert.Equal("handler", reported.Message);
                    Assert.Equal(1, reports);

                    EventThreadConfiguration.Mode = EventThreadMode.CommunicationThread;
                    reported = null;
                    device.Display("U", LightColor.Red);
                    Assert.True(XGateRun.Until(() => reported != null));
                    Assert.StartsWith("MulticastControl.CommandQueueExecutor", handlerThread);
                }
                finally
                {
                    EventThreadConfiguration.Mode = EventThreadMode.CommunicationThread;
                    EventSubscriber.UnhandledException -= onUnhandled;
                }
            }
        }

        [Fact]
        public void ProjectIsSavedAndReadBackWithItsGatewayBusesAndDevices()
        {
            InstallProject project = new InstallProject();
            XGate gate = new XGate(new IPEndPoint(IPAddress.Loopback, 5020), 2);
            gate.Buses[0].Devices.AddOrUpdate(new Ptl600U(1, Ptl600UType.Surface));
            gate.Buses[1].Devices.AddOrUpdate(new Ptl900U(2, Ptl900UType.P24));
            gate.EnableLight = true;
            project.XGates.AddOrUpdate(gate);
            string path = Path.GetTempFileName();
            try
            {
                project.SerializeTo(path);
                InstallProject read = InstallProject.DeserializeFrom(path);

                XGate readGate = read.XGates.Single();
                Assert.Equal(new IPEndPoint(IPAddress.Loopback, 5020), readGate.IPEndPoint);
                Assert.True(readGate.EnableLight);
                Assert.Equal(2, readGate.Buses.Count);
                Ptl600U small = Assert.IsType<Ptl600U>(readGate.Buses[0].Devices[1]);
                Assert.Equal(Ptl600UType.Surface, small.MinorType);
                Ptl900U large = Assert.IsType<Ptl900U>(readGate.Buses[1].Devices[2]);
                Assert.Equal(Ptl900UType.P24, large.MinorType);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
