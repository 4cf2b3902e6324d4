/*
 * Asks an Rfid device for a single byte through ByteResultProtocol and passes it to
 * OnReadHRDLengthFinish. Execute times the exchange into the per-call and device statistics and
 * raises RaiseExecuteProtocol on success. Every exception inside the try is returned as the
 * result's Error.
 */
using System;
using Ptl.Device;
using Ptl.Device.Communication;
using Commands;
using Execution;

namespace RfidLengthCommands
{
    [Serializable]
    internal class ReadRfidLengthCommand : PtlCommand
    {
        #region Excute

        internal override ExecutionResult Execute(PtlDevice device, ICommunicationClient communicationClient)
        {
            if (device == null)
                throw new ArgumentNullException(Ptl.Device.Language.PTLConstants.PTLDeviceNullParam);
            if (communicationClient == null)
                throw new ArgumentNullException(Ptl.Device.Language.PTLConstants.ComunicationClientNullParam);

            ExecutionResult operationStatus = new ExecutionResult();
            // The cast precedes the try, so a device that is not an Rfid throws
            // InvalidCastException to the caller.
            Rfid unicastDevice = (Rfid)device;
            CommunicationStatistics cOperationStatistics = new CommunicationStatistics();
            DateTime start = DateTime.Now;
            DateTime end = DateTime.Now;
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();

            try
            {
                start = DateTime.Now;
                sw.Reset();
                sw.Start();

                ByteResultProtocol protocol = new ByteResultProtocol();
                byte length =
                    communicationClient.Execute<byte>(device.Address, protocol);


                // Raised before the stopwatch stops, so handler time counts toward the elapsed
                // time and a handler exception makes the read a failure.
                unicastDevice.OnReadHRDLengthFinish(new ReadHRDLengthArgs(length));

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

                // A CommunicationClientConnectException is excluded from statistics and RaiseError
                // but is still returned as Error; InError keeps its previous value.
                if (!(ex is CommunicationClientConnectException))
                {
                    TimeSpan et = sw.Elapsed;
                    cOperationStatistics.Add(false, et);
                    unicastDevice.CommunicationStatistics.Add(false, et);
                    unicastDevice.RaiseError(new PtlDeviceErrorEventArgs(communicationClient, ex));
                }
                operationStatus.Error = ex;
            }

            // Attached on both paths, so a failed read still returns its timing.
            operationStatus.SetStatistics(cOperationStatistics);
            return operationStatus;
        }
        #endregion
    }
}
