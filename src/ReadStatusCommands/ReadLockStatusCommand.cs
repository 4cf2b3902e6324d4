/*
 * Performs one BinaryStatusProtocol exchange with a PtlEleLock and passes the trimmed reply to
 * subscribers via RaiseReadStatus1. The exchange is timed into a per-call statistics object and
 * into the device's running statistics, and the per-call object is attached to the returned
 * ExecutionResult on every path. RaiseExecuteProtocol follows a success, and exceptions are kept
 * as the result's Error.
 */
using System;
using Ptl.Device;
using Ptl.Device.Communication;
using Commands;
using Execution;
using BinaryStatuses;

namespace ReadStatusCommands
{
    internal class ReadLockStatusCommand : PtlCommand
    {

        #region Excute

        internal override ExecutionResult Execute(PtlDevice device, ICommunicationClient communicationClient)
        {
            if (device == null)
                throw new ArgumentNullException(Ptl.Device.Language.PTLConstants.PTLDeviceNullParam);
            if (communicationClient == null)
                throw new ArgumentNullException(Ptl.Device.Language.PTLConstants.ComunicationClientNullParam);

            ExecutionResult operationStatus = new ExecutionResult();
            // The cast is outside the try, so a device that is not a PtlEleLock raises
            // InvalidCastException to the caller.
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

                BinaryStatusProtocol protocol =
                    new BinaryStatusProtocol();
                String status =
                    communicationClient.Execute<string>(device.Address, protocol);

                int length = (int)unicastDevice.MinorType;
                // Keeps the last length characters of an eight-character reply: MinorType 2 turns
                // "00000011" into "11". A shorter reply throws into the catch.
                status = status.Substring(8 - length, length);

                EleLockEventArgs args = new EleLockEventArgs();
                args.AddItem(status);
                // Fired while the stopwatch runs, so handler time is in the elapsed figure and a
                // handler exception marks the call failed.
                unicastDevice.RaiseReadStatus1(args);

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

                // A connect failure is neither counted nor raised as an error, but it is still
                // returned in Error.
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
