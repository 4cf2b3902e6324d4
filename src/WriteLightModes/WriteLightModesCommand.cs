/*
 * Sends a list of light modes for one channel to a PtlEleLock device through a
 * LightModeListProtocol. It returns an ExecutionResult with success, timing statistics or the
 * caught exception. Channel and LightModes are read only when Execute runs, so any changes made
 * before that call are what gets sent. Connect exceptions are stored in the result without
 * statistics or an error event.
 */
using System;
using System.Collections.Generic;
using Commands;
using Execution;
using Ptl.Device;
using Ptl.Device.Communication.Command;
using Ptl.Device.Communication.Protocol.Unicast;
using Ptl.Device.Communication;

namespace WriteLightModes
{
    [Serializable]
    class WriteLightModesCommand : PtlCommand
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
                var protocol = new LightModeListProtocol();
                protocol.SetChannel(Channel);
                // The current list instance is passed as it is when Execute runs; an empty list is
                // passed through as empty.
                protocol.SetLightModes(LightModes);
                client.Execute(ptlEleLock.Address, protocol);
                var stop = DateTime.Now;
                timer.Stop();
                TimeSpan timeSpent = timer.Elapsed;
                stats.Add(true, timeSpent);
                ptlEleLock.CommunicationStatistics.Add(true, timeSpent);
                ptlEleLock.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client,protocol,start,stop));
                result.SetSuccess(true);
                device.InError = false;
            }
            catch (Exception ex)
            {
                timer.Stop();
                // A connect exception is recorded only in result.Error, with no statistics and no
                // device error event.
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
        /// Starts empty, so a command whose list was never set sends no light modes.
        /// </summary>
        private List<LightMode> _list=new List<LightMode>();

        public List<LightMode> LightModes
        {
            // Returns the live list, so items added through the getter are exactly what Execute
            // later sends.
            get { return _list; }
            set
            {
                // Assigning null is ignored and keeps the previous list, so the getter never
                // returns null.
                if (value != null)
                {
                    _list = value;
                }
            }
        }

        /// <summary>
        /// Channel is passed to the protocol; it is 0 until set.
        /// </summary>
        public byte Channel
        {
            get;set;
        }
    }
}
