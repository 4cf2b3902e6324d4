/*
 * Performs one BinaryListProtocol exchange with a PtlEleLock, trims every returned string and
 * reports them all through RaiseReadLampStatus. Timing, statistics on both the per-call object and
 * the device, and RaiseExecuteProtocol follow the read event. Exceptions are stored in the
 * result's Error instead of propagating.
 */
using System;
using System.Collections.Generic;
using Ptl.Device;
using Ptl.Device.Communication;
using Commands;
using Execution;
using BinaryLists;

namespace ReadListCommands
{
    internal class ReadLockListCommand : PtlCommand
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
            // The cast comes before the try, so any device that is not a PtlEleLock throws
            // InvalidCastException straight to the caller.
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

                BinaryListProtocol protocol =
                    new BinaryListProtocol();

                List<String> status =
                    communicationClient.Execute<List<string>>(device.Address, protocol);

                EleLockEventArgs args = new EleLockEventArgs();
                int length = (int)unicastDevice.MinorType;

                // Adds one item per reply element, in list order. An empty list still raises the
                // event with no items, while a null list throws and is recorded as a failure.
                foreach (string s in status)
                {
                    // Each element keeps its last length characters, where length is MinorType:
                    // with length 3, "00000101" gives "101". Any element shorter than 8, or a
                    // length above 8, sends the whole batch into the catch.
                    string st = s.Substring(8 - length, length); ;
                    args.AddItem(st);
                }
                unicastDevice.RaiseReadLampStatus(args);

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

                // Connect failures are kept out of the statistics and RaiseError but are still
                // stored as Error; the device's InError flag is left as it was.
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
