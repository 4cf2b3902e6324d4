/*
 * Sends a fixed text to a Ptl900U device through a SurfaceTextProtocol. It returns an
 * ExecutionResult with success, timing statistics or the caught exception. The text is set once at
 * construction and reused on every Execute, so one instance always sends the same string.
 */
using System;
using Commands;
using Execution;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Protocol.Unicast;

namespace SendText
{
    [Serializable]
    class SendTextCommand : PtlCommand
    {
        /// <summary>
        /// Stored as given by the constructor, with no null or length check in this class.
        /// </summary>
        private string _text;

        public SendTextCommand(string text)
        {
            _text = text;
        }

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
            // The cast sits outside the try block, so a device that is not a Ptl900U throws
            // InvalidCastException to the caller.
            var ptl900U = (Ptl900U)device;
            var stats = new CommunicationStatistics();
            var timer = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                var start = DateTime.Now;
                timer.Reset();
                timer.Start();
                var protocol = new SurfaceTextProtocol();
                protocol.SetText(_text);
                
                client.Execute(ptl900U.Address, protocol);
                var stop = DateTime.Now;
                timer.Stop();
                TimeSpan timeSpent = timer.Elapsed;
                stats.Add(true, timeSpent);
                ptl900U.CommunicationStatistics.Add(true, timeSpent);
                ptl900U.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client, protocol, start, stop));
                result.SetSuccess(true);
                // Success clears the error flag; the catch path leaves it untouched.
                device.InError = false;
            }
            catch (Exception ex)
            {
                timer.Stop();
                // A connect exception is kept in result.Error but is not counted in statistics or
                // raised as a device error.
                if (!(ex is CommunicationClientConnectException))
                {
                    TimeSpan timeSpent = timer.Elapsed;
                    stats.Add(false, timeSpent);
                    ptl900U.CommunicationStatistics.Add(false, timeSpent);
                    ptl900U.RaiseError(new PtlDeviceErrorEventArgs(client, ex));
                }
                result.Error = ex;
            }
            result.SetStatistics(stats);
            return result;
        }
    }
}
