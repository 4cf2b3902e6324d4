/*
 * Reads the input status of an AndonKit device in one protocol exchange, passes the reply to the
 * device's input-collect handlers, and times the exchange. On success the elapsed time goes both
 * into a per-call statistics object and into the device's cumulative statistics, a
 * protocol-executed event is raised, the result is marked successful and InError is cleared. On
 * failure the exception is stored in result.Error, but only non-connect exceptions are counted as
 * failed exchanges and raised as device errors.
 */
using System;
using System.Diagnostics;
using Commands;
using Execution;
using InputPortStatusProtocols;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Command;
using Ptl.Device.Properties;

namespace AndonKitCommands
{
    /// <summary>
    /// Model PTL denetleyicisi ile çağrı butonu iletişimi.
    /// </summary>
    class CollectAndonKitInput : PtlCommand
    {
        #region internal methods

        /// <summary>
        /// Protokolü yürütür.
        /// </summary>
        /// <param name="ptlDevice">Protokol çift tarafından yürütülecek aygıt.</param>
        /// <param name="client">Protokolü işlemek için haberleşme arayüzü.</param>
        /// <returns>Aygıt ile haberleşme sonucu.</returns>
        internal override ExecutionResult Execute(PtlDevice ptlDevice, ICommunicationClient client)
        {
            if (ptlDevice == null)
            {
                throw new ArgumentNullException(Resources.PtlDeviceNull);
            }

            if (client == null)
            {
                throw new ArgumentNullException(Global.CommunicationClientNull);
            }

            ExecutionResult result = new ExecutionResult();
            // The cast sits outside the try block, so a device that is not an AndonKit throws
            // InvalidCastException to the caller instead of landing in result.Error.
            AndonKit andonKit = (AndonKit)ptlDevice;

            CommunicationStatistics communicationStatistics = new CommunicationStatistics();

            // Both timestamps are assigned before the try block so the catch block can read them.
            // The real start time is taken again inside the try block.
            DateTime executeStartTime = DateTime.Now;
            DateTime protocolExecuteEndTime = DateTime.Now;
            Stopwatch stopwatch = Stopwatch.StartNew();
            try
            {
                executeStartTime = DateTime.Now;
                stopwatch.Reset();
                stopwatch.Start();
                InputPortStatusProtocol protocol = new InputPortStatusProtocol();
                AndonKitCollectInputArgs arguments = new AndonKitCollectInputArgs(client.Execute<InputPortStatus>(andonKit.Address, protocol));
                // The stopwatch is still running here, so time spent in input-collect handlers is
                // part of the elapsed time recorded below.
                andonKit.OnInputCollect(arguments);
                protocolExecuteEndTime = DateTime.Now;
                stopwatch.Stop();
                TimeSpan protocolExecuteElapsedTime = stopwatch.Elapsed;
                communicationStatistics.Add(true, protocolExecuteElapsedTime);
                andonKit.CommunicationStatistics.Add(true, protocolExecuteElapsedTime);

                andonKit.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client, protocol, executeStartTime, protocolExecuteEndTime));
                result.SetSuccess(true);

                ptlDevice.InError = false;
            }
            catch (Exception exc)
            {
                protocolExecuteEndTime = DateTime.Now;
                stopwatch.Stop();

                // A connect failure adds nothing to the statistics and raises no error event, but
                // it is still returned in result.Error.
                if (!(exc is CommunicationClientConnectException))
                {
                    TimeSpan protocolExecuteElapsedTime = stopwatch.Elapsed;
                    communicationStatistics.Add(false, protocolExecuteElapsedTime);
                    andonKit.CommunicationStatistics.Add(false, protocolExecuteElapsedTime);

                    andonKit.RaiseError(new PtlDeviceErrorEventArgs(client, exc));
                }
                result.Error = exc;
            }
            // Statistics are attached on both paths. After a connect failure the per-call object
            // holds no entries.
            result.SetStatistics(communicationStatistics);

            return result;
        }

        #endregion internal methods
    }
}
