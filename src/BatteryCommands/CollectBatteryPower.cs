/*
 * Sends a battery power query to a PtlBattery device, times the exchange, and passes the decoded
 * power result to the device's search handlers. The exchange is counted as successful and the
 * protocol-executed event is raised before the handlers run, so handler time is not in the
 * recorded elapsed time. On failure the exception ends up in result.Error. Connect exceptions are
 * left out of statistics and error events, while all others are counted as failed and raised as
 * device errors.
 */
using System;
using System.Diagnostics;
using Commands;
using Execution;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Properties;

namespace BatteryCommands
{
    /// <summary>
    /// Model PTL denetleyicisi ile batarya güç bilgisinin toplanması.
    /// </summary>
    class CollectBatteryPower : PtlCommand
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

            // The cast runs outside the try block, so a device that is not a PtlBattery throws
            // InvalidCastException to the caller rather than into result.Error.
            PtlBattery battery = (PtlBattery)ptlDevice;

            CommunicationStatistics communicationStatistics = new CommunicationStatistics();

            DateTime executeStartTime = DateTime.Now;
            DateTime protocolExecuteEndTime = DateTime.Now;
            // StartNew only provides a running instance here. It is reset and restarted right
            // before the query, so setup time is not measured.
            Stopwatch stopwatch = Stopwatch.StartNew();
            try
            {
                executeStartTime = DateTime.Now;
                stopwatch.Reset();
                stopwatch.Start();
                BatteryPowerProtocol collectPowerStatusProtocol = new BatteryPowerProtocol();
                BatteryPowerResult batteryPowerResult = client.Execute<BatteryPowerResult>(battery.Address, collectPowerStatusProtocol);
                protocolExecuteEndTime = DateTime.Now;
                stopwatch.Stop();
                TimeSpan protocolExecuteElapsedTime = stopwatch.Elapsed;
                communicationStatistics.Add(true, protocolExecuteElapsedTime);
                battery.CommunicationStatistics.Add(true, protocolExecuteElapsedTime);

                // Subscribers to the protocol-executed event see the exchange before the power
                // result reaches the search handlers.
                battery.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client, collectPowerStatusProtocol, executeStartTime, protocolExecuteEndTime));
                BatterySearchPowerArgs arguments = new BatterySearchPowerArgs(batteryPowerResult);
                // OnBatterySearch reports an exception thrown by a search handler to
                // EventSubscriber, so it does not reach the catch below.
                battery.OnBatterySearch(arguments);
                result.SetSuccess(true);
                // InError is cleared only on this path, and the catch block leaves it as it was.
                ptlDevice.InError = false;
            }
            catch (Exception exc)
            {
                protocolExecuteEndTime = DateTime.Now;
                stopwatch.Stop();

                // Connect exceptions skip the statistics and the error event but are still
                // returned through result.Error.
                if (!(exc is CommunicationClientConnectException))
                {
                    TimeSpan protocolExecuteElapsedTime = stopwatch.Elapsed;
                    communicationStatistics.Add(false, protocolExecuteElapsedTime);
                    battery.CommunicationStatistics.Add(false, protocolExecuteElapsedTime);
                    battery.RaiseError(new PtlDeviceErrorEventArgs(client, exc));
                }
                result.Error = exc;
            }

            // After a connect failure the per-call statistics attached here hold no entries.
            result.SetStatistics(communicationStatistics);

            return result;
        }

        #endregion internal methods
    }
}
