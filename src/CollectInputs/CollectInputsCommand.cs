using System;
using Commands;
using Execution;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Protocol.Unicast;

namespace CollectInputs
{
    /// <summary>
    /// Reads the input status of an MTC and raises an input-collect event with the reply.
    /// </summary>
    class CollectInputsCommand : PtlCommand
    {
        internal override ExecutionResult Execute(PtlDevice device, ICommunicationClient client)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }
            if (client == null)
            {
                throw new ArgumentNullException("client");
            }
            ExecutionResult result = new ExecutionResult();
            // The cast to MTC throws outside the try block for any other device type.
            var mtc = (MTC)device;
            string clientName = String.Concat(client.Name, " ", device.Address);
            var stats = new CommunicationStatistics();
            DateTime start = DateTime.Now;
            DateTime stop = DateTime.Now;
            var timer = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                var start1 = DateTime.Now;
                timer.Reset();
                timer.Start();
                var protocol = new MtcInputStatusProtocol();
                var args = new MTCCollectInputArgs(client.Execute<MTCGetInputStatusResult>(mtc.Address, protocol));
                // The input event is raised before the timer stops, so the time of its handlers is
                // included in the recorded duration; an exception from a handler is reported as a
                // failed exchange.
                mtc.RaiseInputCollect(args);
                var stop1 = DateTime.Now;
                timer.Stop();
                TimeSpan timeSpent = timer.Elapsed;
                stats.Add(true, timeSpent);
                mtc.CommunicationStatistics.Add(true, timeSpent);
                mtc.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client, protocol, start1, stop1));
                result.SetSuccess(true);
                device.InError = false;
            }
            catch (Exception ex)
            {
                stop = DateTime.Now;
                timer.Stop();
                // Connect failures are left out of the statistics and raise no error event, but
                // they are still returned in result.Error.
                if (!(ex is CommunicationClientConnectException))
                {
                    TimeSpan timeSpent = timer.Elapsed;
                    stats.Add(false, timeSpent);
                    mtc.CommunicationStatistics.Add(false, timeSpent);
                    mtc.RaiseError(new PtlDeviceErrorEventArgs(client, ex));
                }
                result.Error = ex;
            }
            result.SetStatistics(stats);
            return result;
        }
    }
}
