using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ptl.Device.StandIn;

namespace Ptl.Device.Tests
{
    /// <summary>
    /// An XGate with one bus pointed at a fresh stand-in on 127.0.0.1, as a caller builds it.
    /// </summary>
    internal sealed class XGateRun : IDisposable
    {
        public readonly DeviceStandIn StandIn = new DeviceStandIn();
        public readonly XGate Gate;

        public XGateRun(params PtlDevice[] devices)
        {
            Gate = new XGate(new IPEndPoint(IPAddress.Loopback, StandIn.Port), 1);
            foreach (PtlDevice device in devices)
            {
                Gate.Buses[0].Devices.AddOrUpdate(device);
            }
        }

        public RS485Bus Bus
        {
            get { return Gate.Buses[0]; }
        }

        public void Dispose()
        {
            Gate.StopUnicastCommandQueue(true);
            Gate.Dispose();
            StandIn.Dispose();
        }

        /// <summary>A loopback port that nothing listens on.</summary>
        public static int FreePort()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }

        /// <summary>Waits for a condition the bus thread brings about.</summary>
        public static bool Until(Func<bool> condition, int timeoutMilliseconds = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMilliseconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Thread.Sleep(10);
            }
            return true;
        }
    }
}
