/*
 * Sends one AddressProtocol frame to a PtlEleLock device and returns an ExecutionResult that holds
 * success or the caught exception, plus timing statistics. The command's Address goes inside the
 * frame, while the device's own Address decides where the frame is sent. On success the device's
 * error flag is cleared and its execute-protocol event is raised. Failures are returned in the
 * result rather than thrown.
 */
using System;
using Commands;
using Execution;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Protocol.Unicast;

namespace AddressedCommand
{
    [Serializable]
    class WriteAddressCommand : PtlCommand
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
            // The cast sits before the try block, so a device that is not a PtlEleLock throws
            // InvalidCastException to the caller instead of landing in result.Error.
            var ptlEleLock = (PtlEleLock)device;
            var stats = new CommunicationStatistics();
            var timer = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                var start = DateTime.Now;
                timer.Reset();
                timer.Start();
                var protocol = new AddressProtocol();
                protocol.Address = Address;
                client.Execute(ptlEleLock.Address, protocol);
                var stop = DateTime.Now;
                timer.Stop();
                TimeSpan timeSpent = timer.Elapsed;
                // The same elapsed time goes into this call's own statistics and into the device's
                // running statistics.
                stats.Add(true, timeSpent);
                ptlEleLock.CommunicationStatistics.Add(true, timeSpent);
                ptlEleLock.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client,protocol,start,stop));
                result.SetSuccess(true);
                device.InError = false;
            }
            catch (Exception ex)
            {
                timer.Stop();
                // A connect exception is left out of both statistics and the error event, but it
                // is still stored in result.Error below.
                if (!(ex is CommunicationClientConnectException))
                {
                    TimeSpan timeSpent = timer.Elapsed;
                    stats.Add(false, timeSpent);
                    ptlEleLock.CommunicationStatistics.Add(false, timeSpent);
                    ptlEleLock.RaiseError(new PtlDeviceErrorEventArgs(client, ex));
                }
                result.Error = ex;
            }
            result.SetStatistics(stats);
            return result;
        }

        /// <summary>
        /// Value placed inside the frame; it is 0 until set.
        /// </summary>
        public byte Address
        {
            get;set;
        }
    }
}
