/*
 * Sends two configured bytes to a PtlEleLock through ParameterPairProtocol and reads no reply
 * value. Execute times the send and records it in a per-call statistics object returned with the
 * ExecutionResult and in the device's statistics. It raises RaiseExecuteProtocol after a success
 * and keeps any exception as the result's Error.
 */
using System;
using Ptl.Device;
using Ptl.Device.Communication;
using Commands;
using Execution;

namespace SendCommands
{
    [Serializable]
    internal class SendBytePairCommand : PtlCommand
    {
        /// <summary>
        /// Both default to 0 and are read when Execute runs, so changes made between runs apply to
        /// the next send.
        /// </summary>
        private byte firstValue;
        private byte secondValue;

        #region Getter and Setters

        public byte FirstValue
        {
            get { return firstValue; }
            set { firstValue = value; }
        }

        public byte SecondValue
        {
            get { return secondValue; }
            set { secondValue = value; }
        }

        #endregion

        #region Excute

        internal override ExecutionResult Execute(PtlDevice device, ICommunicationClient communicationClient)
        {
            if (device == null)
                throw new ArgumentNullException(Ptl.Device.Language.PTLConstants.PTLDeviceNullParam);
            if (communicationClient == null)
                throw new ArgumentNullException(Ptl.Device.Language.PTLConstants.ComunicationClientNullParam);

            ExecutionResult operationStatus = new ExecutionResult();
            // The cast comes before the try, so a non-PtlEleLock device throws
            // InvalidCastException to the caller; here the device type is used only for its
            // statistics and events.
            PtlEleLock unicastDevice = (PtlEleLock)device;
            CommunicationStatistics cOperationStatistics = new CommunicationStatistics();
            DateTime start = DateTime.Now;
            DateTime end = DateTime.Now;
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();

            try
            {
                start = DateTime.Now;
                sw.Reset();
                sw.Start();

                ParameterPairProtocol protocol = new ParameterPairProtocol();

                protocol.SetFirstValue(this.FirstValue);
                protocol.SetSecondValue(this.SecondValue);

                // Its return value, if any, is not read, so success here means only that the call
                // did not throw.
                communicationClient.Execute(device.Address, protocol);

                end = DateTime.Now;
                sw.Stop();
                TimeSpan et = sw.Elapsed;
                cOperationStatistics.Add(true, et);
                unicastDevice.CommunicationStatistics.Add(true, et);

                // Update event 
                unicastDevice.RaiseExecuteProtocol(new Ptl.Device.PtlDeviceExecuteProtocolEventArgs(communicationClient,
                                                protocol, start, end));

                operationStatus.SetSuccess(true);
                device.InError = false;
            }
            catch (Exception ex)
            {
                end = DateTime.Now;
                sw.Stop();

                // Connect failures are excluded from statistics and RaiseError but are still
                // reported in Error. InError is only ever cleared here, on success.
                if (!(ex is CommunicationClientConnectException))
                {
                    TimeSpan et = sw.Elapsed;
                    cOperationStatistics.Add(false, et);
                    unicastDevice.CommunicationStatistics.Add(false, et);
                    unicastDevice.RaiseError(new PtlDeviceErrorEventArgs(communicationClient, ex));
                }
                operationStatus.Error = ex;
            }

            operationStatus.SetStatistics(cOperationStatistics);
            return operationStatus;
        }

        #endregion

    }
}
