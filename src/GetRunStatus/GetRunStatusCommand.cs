/*
 * Sends an MtcStatusProtocol that carries four MTCStatus values to an MTC device and returns an
 * ExecutionResult with success, timing statistics or the caught exception. The four properties are
 * read only when Execute runs, so they must be set before that call. Success clears the device's
 * error flag and raises its execute-protocol event.
 */
using System;
using Commands;
using Execution;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Protocol.Unicast;

namespace GetRunStatus
{
    [Serializable]
    class GetRunStatusCommand : PtlCommand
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
            // The cast sits outside the try block, so a device that is not an MTC throws
            // InvalidCastException to the caller.
            var mtc = (MTC)device;
            var stats = new CommunicationStatistics();
            var timer = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                var start = DateTime.Now;
                timer.Reset();
                timer.Start();
                var protocol = new MtcStatusProtocol();
                protocol.SetFirstStatus(FirstStatus);
                protocol.SetSecondStatus(SecondStatus);
                protocol.SetThirdStatus(ThirdStatus);
                protocol.SetFourthStatus(FourthStatus);
                // The call is typed to an MTCGetRunStatusResult reply, but the ExecutionResult
                // records only success, error and timing, not the reply.
                client.Execute<MTCGetRunStatusResult>(mtc.Address, protocol);
                var stop = DateTime.Now;
                timer.Stop();
                TimeSpan timeSpent = timer.Elapsed;
                stats.Add(true, timeSpent);
                mtc.CommunicationStatistics.Add(true, timeSpent);
                mtc.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client,protocol,start,stop));
                result.SetSuccess(true);
                device.InError = false;
            }
            catch (Exception ex)
            {
                timer.Stop();
                // A connect exception is stored in result.Error, but no statistics are recorded
                // for it and no device error event is raised.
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

        /// <summary>
        /// The values are applied in order from first to fourth; any not set keep the default value
        /// of MTCStatus.
        /// </summary>
        public MTCStatus FirstStatus { get; set; }

        public MTCStatus SecondStatus { get; set; }

        public MTCStatus ThirdStatus { get; set; }

        public MTCStatus FourthStatus { get; set; }
    }
}
