/*
 * Reads the input status of an MTC device and passes the reply to the device's input-collect
 * event. It returns an ExecutionResult with success, timing statistics or the caught exception.
 * Connect exceptions are stored in the result but skip the statistics and the error event.
 */
using System;
using Commands;
using Execution;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Protocol.Unicast;

namespace CollectInputs
{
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
            // The cast happens outside the try block, so a device that is not an MTC throws
            // InvalidCastException to the caller.
            var mtc = (MTC)device;
            var stats = new CommunicationStatistics();
            var timer = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                var start = DateTime.Now;
                timer.Reset();
                timer.Start();
                var protocol = new MtcInputStatusProtocol();
                var args = new MTCCollectInputArgs(client.Execute<MTCGetInputStatusResult>(mtc.Address, protocol));
                // Handlers run before the stop time and the timer are taken, so their run time
                // counts in the recorded duration. An exception they throw is caught below and
                // counted as a failed exchange.
                mtc.RaiseInputCollect(args);
                var stop = DateTime.Now;
                timer.Stop();
                TimeSpan timeSpent = timer.Elapsed;
                stats.Add(true, timeSpent);
                mtc.CommunicationStatistics.Add(true, timeSpent);
                mtc.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client, protocol, start, stop));
                result.SetSuccess(true);
                // Only success resets the flag; a failure leaves it as it was.
                device.InError = false;
            }
            catch (Exception ex)
            {
                timer.Stop();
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
