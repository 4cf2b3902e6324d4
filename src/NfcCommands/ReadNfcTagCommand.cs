/*
 * Reads a tag from one PtlNFC device by executing a HexIdProtocol and raises the device's Read
 * event with the returned string. The exchange time is recorded both in a per-call statistics
 * object and in the device's cumulative statistics. Failures come back in the ExecutionResult and
 * are not thrown.
 */
using System;
using Ptl.Device;
using Ptl.Device.Communication;
using Commands;
using Execution;
using HexIdentifiers;

namespace NfcCommands
{
    internal class ReadNfcTagCommand : PtlCommand
    {

        #region Excute

        /// <summary>
        /// Only null arguments throw. Every other failure inside the try ends up in
        /// ExecutionResult.Error, so callers must check the returned result.
        /// </summary>
        internal override ExecutionResult Execute(PtlDevice device, ICommunicationClient communicationClient)
        {
            if (device == null)
                throw new ArgumentNullException(Ptl.Device.Language.PTLConstants.PTLDeviceNullParam);
            if (communicationClient == null)
                throw new ArgumentNullException(Ptl.Device.Language.PTLConstants.ComunicationClientNullParam);

            ExecutionResult operationStatus = new ExecutionResult();
            // This cast sits outside the try, so a device that is not a PtlNFC throws
            // InvalidCastException straight to the caller.
            PtlNFC unicastDevice = (PtlNFC)device;
            CommunicationStatistics cOperationStatistics = new CommunicationStatistics();
            DateTime start = DateTime.Now;
            DateTime end = DateTime.Now;
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();

            try
            {
                start = DateTime.Now;
                // The stopwatch is reset here so the measured time covers the protocol exchange
                // and the Read handlers only.
                sw.Reset();
                sw.Start();


                HexIdProtocol protocol = new HexIdProtocol();
                PtlNFCEventArgs nfc = new PtlNFCEventArgs(
                    communicationClient.Execute<String>(device.Address, protocol));

                unicastDevice.RaiseRead(nfc);


                end = DateTime.Now;
                sw.Stop();
                TimeSpan et = sw.Elapsed;
                cOperationStatistics.Add(true, et);
                unicastDevice.CommunicationStatistics.Add(true, et);

                // Update event 
                unicastDevice.RaiseExecuteProtocol(new Ptl.Device.PtlDeviceExecuteProtocolEventArgs(communicationClient,
                                                protocol, start, end));

                operationStatus.SetSuccess(true);
                // A successful read clears the device's error flag.
                device.InError = false;
            }
            catch (Exception ex)
            {
                end = DateTime.Now;
                sw.Stop();

                // Connection failures are neither counted as failed exchanges nor raised as Error
                // events, but they still land in the result.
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
