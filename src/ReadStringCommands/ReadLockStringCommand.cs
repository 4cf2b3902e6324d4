/*
 * Performs one BinaryStringProtocol exchange with a PtlEleLock and passes the trimmed reply to
 * RaiseReadButtonStatus. Execute then stops timing, adds the elapsed time to the per-call and
 * device statistics and raises RaiseExecuteProtocol. Any exception, including one from a read
 * handler, is caught and returned as Error together with the per-call statistics.
 */
using System;
using Ptl.Device;
using Ptl.Device.Communication;
using Commands;
using Execution;
using BinaryStrings;

namespace ReadStringCommands
{
    internal class ReadLockStringCommand : PtlCommand
    {

        #region Getter and Setters

        #endregion

        #region Excute

        internal override ExecutionResult Execute(PtlDevice device, ICommunicationClient communicationClient)
        {
            if (device == null)
                throw new ArgumentNullException(Ptl.Device.Language.PTLConstants.PTLDeviceNullParam);
            if (communicationClient == null)
                throw new ArgumentNullException(Ptl.Device.Language.PTLConstants.ComunicationClientNullParam);

            ExecutionResult operationStatus = new ExecutionResult();
            // The cast comes ahead of the try, so a device that is not a PtlEleLock throws
            // InvalidCastException out of Execute.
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


                BinaryStringProtocol protocol =
                    new BinaryStringProtocol();
                String status =
                    communicationClient.Execute<string>(device.Address, protocol);

                int length = (int)unicastDevice.MinorType;
                // The start index is 8 minus length, with MinorType as the length: length 5 on
                // "00010110" gives "10110". A reply under eight characters, or a length outside 0
                // to 8, throws and is handled as a failure.
                status = status.Substring(8 - length, length);

                EleLockEventArgs args = new EleLockEventArgs();
                args.AddItem(status);
                unicastDevice.RaiseReadButtonStatus(args);

                end = DateTime.Now;
                sw.Stop();
                TimeSpan et = sw.Elapsed;
                cOperationStatistics.Add(true, et);
                unicastDevice.CommunicationStatistics.Add(true, et);

                // Update event 
                unicastDevice.RaiseExecuteProtocol(new Ptl.Device.PtlDeviceExecuteProtocolEventArgs(communicationClient,
                                                protocol, start, end));

                operationStatus.SetSuccess(true);
                // Cleared only on the success path; the catch leaves InError untouched.
                device.InError = false;
            }
            catch (Exception ex)
            {
                end = DateTime.Now;
                sw.Stop();

                // Connection exceptions bypass both statistics and RaiseError, so the device's
                // counts reflect only the other outcomes.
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
