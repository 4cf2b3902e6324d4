using System;
using System.Net;
using System.Threading;
using Ptl.Device;
using Ptl.Device.Communication.Command;
using Ptl.Device.StandIn;

// Shows text on a Ptl600U and an item on a Ptl900U behind an XGate, lets the stand-in play the
// operator pressing both keys, and prints what the Pressed events report.
internal static class Program
{
    private static void Main()
    {
        using (DeviceStandIn standIn = new DeviceStandIn())
        {
            XGate gate = new XGate(new IPEndPoint(IPAddress.Loopback, standIn.Port), 1);
            Ptl600U small = new Ptl600U(1);
            Ptl900U large = new Ptl900U(2);
            gate.Buses[0].Devices.AddOrUpdate(small);
            gate.Buses[0].Devices.AddOrUpdate(large);

            CountdownEvent presses = new CountdownEvent(2);
            small.Pressed += (s, e) => { Console.WriteLine("600U {0}: OK pressed", small.Address); presses.Signal(); };
            large.Pressed += (s, e) =>
            {
                foreach (var result in e.ResultByItem)
                {
                    Console.WriteLine("900U {0}: item {1} confirmed with {2}", large.Address, result.Key.Name, result.Value);
                }
                presses.Signal();
            };

            gate.StartUnicastCommandQueue();
            small.Display("PICK 3", LightColor.Green, true);
            large.Display(new[] { new Display900UItem { Name = "A-01", Count = 3 } }, LightColor.Green, true);
            Thread.Sleep(500);

            // The operator presses OK on the 600U and confirms 3 on the 900U.
            standIn.SetReply(1, new byte[] { 0x03, 0x00, 0x00, 0x00, 0x03 }, 0x03, 0x01, 0x01);
            standIn.SetReply(2, new byte[] { 0x03, 0x00, 0x00, 0x00, 0x03 }, 0x03, 0x04, 0x00, 0x01, 0x00, 0x03);

            Console.WriteLine(presses.Wait(10000) ? "Both presses collected." : "Timed out waiting for the presses.");
            gate.StopUnicastCommandQueue(true);
            gate.Dispose();
        }
    }
}
