/*
 * Sends one light mode to a PtlEleLock device through a LightModeProtocol. It returns an
 * ExecutionResult with success, timing statistics or the caught exception. The command's Address
 * and LightMode are read only when Execute runs, so they must be set before that call. Connect
 * exceptions are stored in the result, but they skip the statistics and the device's error event.
 */
using System;
using Commands;
using Execution;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Protocol.Unicast;

namespace SetLightMode
{
    [Serializable]
    class SetLightModeCommand : PtlCommand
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
            // The cast sits outside the try block, so a device that is not a PtlEleLock throws
            // InvalidCastException to the caller.
            var ptlEleLock = (PtlEleLock)device;
            var stats = new CommunicationStatistics();
            var timer = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                var start = DateTime.Now;
                timer.Reset();
                timer.Start();
                var protocol = new LightModeProtocol();
                // Two addresses are used here: the command's Address goes inside the protocol,
                // while ptlEleLock.Address on the client call decides where the frame is sent.
                protocol.Address = Address;
                protocol.SetLightMode(LightMode);
                client.Execute(ptlEleLock.Address, protocol);
                var stop = DateTime.Now;
                timer.Stop();
                TimeSpan timeSpent = timer.Elapsed;
                stats.Add(true, timeSpent);
                ptlEleLock.CommunicationStatistics.Add(true, timeSpent);
                ptlEleLock.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client, protocol, start, stop));
                result.SetSuccess(true);
                // Only the success path clears the error flag.
                device.InError = false;
            }
            catch (Exception ex)
            {
                timer.Stop();
                // Connect failures skip the statistics and the error event but still end up in
                // result.Error.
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
        /// Placed inside the protocol; it is 0 until set.
        /// </summary>
        public byte Address { get; set; }

        /// <summary>
        /// The setter turns null into LightMode.Default, and the backing field also starts at
        /// Default. So the getter never returns null, and SetLightMode never receives null from
        /// this class.
        /// </summary>
        public Ptl.Device.Communication.Command.LightMode LightMode
        {
            get
            {
                return _lightMode;
            }
            set
            {
                if (value == null)
                {
                    value = Ptl.Device.Communication.Command.LightMode.Default;
                }
                _lightMode = value;
            }
        }
        private Ptl.Device.Communication.Command.LightMode _lightMode = Ptl.Device.Communication.Command.LightMode.Default;
    }
}
