/*
 * Reads the status of one input port on its owning device and, when the port reports a change it
 * should act on, sends a command that clears that port, logging both steps. Two fields carry state
 * across calls on the same instance. inputPortStatus caches the read status, so the query is sent
 * only until a status is returned. clearResult marks a clear that is still owed, so a clear that
 * threw is retried by the next call without reading again. Timing, statistics, protocol events and
 * errors all go to the port's Owner device.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using ByteSettingCommands;
using Commands;
using Execution;
using InputPortStatusQueries;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Command;
using Ptl.Device.Log;
using Ptl.Device.Properties;

namespace InputPortCommands
{
    /// <summary>
    /// Model PTL denetleyicisi ile giriş portu durumunun toplanması.
    /// </summary>
    [Serializable]
    class CollectInputPortStatus : PtlCommand
    {
        /// <summary>
        /// Null means no status has been read yet. A query that returns null leaves it null, so the
        /// next call queries again.
        /// </summary>
        private System.Nullable<InputPortStatus> inputPortStatus = null;
        /// <summary>
        /// True from a qualifying read until a clear completes without throwing.
        /// </summary>
        private Boolean clearResult = false;

        #region internal methods

        /// <summary>
        /// Protokolü yürütür.
        /// </summary>
        /// <param name="ioPort">Protokol çift tarafından yürütülecek port.</param>
        /// <param name="client">Protokolü işlemek için haberleşme arayüzü.</param>
        /// <returns>Aygıt ile haberleşme sonucu.</returns>
        internal override ExecutionResult Execute(IOPort ioPort, ICommunicationClient client)
        {
            if (ioPort == null)
            {
                throw new ArgumentNullException(Resources.PtlIOPortNull);
            }

            if (client == null) 
            {
                throw new ArgumentNullException(Global.CommunicationClientNull);
            }

            ExecutionResult result = new ExecutionResult();          
            // The cast and the Owner lookup on the next line run outside the try block, so their
            // exceptions reach the caller rather than result.Error.
            InputPort iOPort = (InputPort)ioPort;
            string logFormatString = client.Name + Global.LogInterface + ioPort.Owner.Address.ToString();

            CommunicationStatistics communicationStatistics = new CommunicationStatistics();

            DateTime executeStartTime = DateTime.Now;
            DateTime protocolExecuteEndTime = DateTime.Now;
            Stopwatch stopwatch = Stopwatch.StartNew();
            try
            {
                if (this.inputPortStatus == null)
                {
                    executeStartTime = DateTime.Now;
                    stopwatch.Reset();
                    stopwatch.Start();
                    InputPortStatusQuery batterySearchProtocol = new InputPortStatusQuery();
                    // Channel is set from the port's Index, so the query targets this port on the
                    // owner device.
                    batterySearchProtocol.Channel = iOPort.Index;
                    this.inputPortStatus = client.Execute<System.Nullable<InputPortStatus>>(iOPort.Owner.Address, batterySearchProtocol);
                    protocolExecuteEndTime = DateTime.Now;
                    stopwatch.Stop();
                    TimeSpan protocolExecuteElapsedTime = stopwatch.Elapsed;
                    communicationStatistics.Add(true, protocolExecuteElapsedTime);
                    iOPort.Owner.CommunicationStatistics.Add(true, protocolExecuteElapsedTime);

                    iOPort.Owner.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client, batterySearchProtocol, 
                        executeStartTime, protocolExecuteEndTime));

                    // InitiallyLow and InitiallyHigh only count while the port has no recorded
                    // Status, that is, on its first reading. LowToHigh and HighToLow always count.
                    // For example, InitiallyHigh reported for a port whose Status is null is
                    // stored, logged and cleared. The same value for a port that already has a
                    // Status is cached but is neither stored, logged nor cleared.
                    if (this.inputPortStatus != null && 
                        ((this.inputPortStatus == InputPortStatus.InitiallyLow && iOPort.Status == null) ||
                        (this.inputPortStatus == InputPortStatus.InitiallyHigh && iOPort.Status == null) ||
                        this.inputPortStatus == InputPortStatus.LowToHigh ||
                        this.inputPortStatus == InputPortStatus.HighToLow))
                    {
                        this.clearResult = true;
                        iOPort.Status = this.inputPortStatus.Value;

                        string message = string.Format(CultureInfo.CurrentCulture, 
                            Resources.CollectInputPortSuccessfulResultFormat, inputPortStatus);
                        Logger.Instance.Write(logFormatString, message, LogLevel.Information);
                    }
                }
                
                // Runs right after a qualifying read, or on a later call when an earlier clear
                // threw and left clearResult true.
                if (this.clearResult) 
                {
                    executeStartTime = DateTime.Now;
                    stopwatch.Reset();
                    stopwatch.Start();
                    ByteSettingCommand clearPortProtocol = new ByteSettingCommand();
                    // The clear command carries the port's Index, which is also cast to
                    // InputPortName for the log message below.
                    clearPortProtocol.Value = iOPort.Index;
                    client.Execute(iOPort.Owner.Address, clearPortProtocol);
                    protocolExecuteEndTime = DateTime.Now;
                    stopwatch.Stop();
                    TimeSpan protocolExecuteElapsedTime = stopwatch.Elapsed;
                    communicationStatistics.Add(true, protocolExecuteElapsedTime);
                    iOPort.Owner.CommunicationStatistics.Add(true, protocolExecuteElapsedTime);

                    iOPort.Owner.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client, clearPortProtocol,
                        executeStartTime, protocolExecuteEndTime));

                    // Reset only after the clear returns, so an exception in the clear keeps it
                    // pending.
                    this.clearResult = false;
                    string message = string.Format(CultureInfo.CurrentCulture,
                        Resources.ClearInputPortSuccessfulResultFormat, (InputPortName)clearPortProtocol.Value);
                    Logger.Instance.Write(logFormatString, message, LogLevel.Information);
                }

                // Success needs a cached status and no pending clear. Once a status is cached and
                // cleared, later calls on this instance send nothing and still report success,
                // with empty statistics.
                if (inputPortStatus != null && this.clearResult == false)
                {
                    result.SetSuccess(true);
                }

                // InError is cleared whenever no exception occurred, even when a null status
                // leaves the result unsuccessful.
                iOPort.Owner.InError = false;
            }
            catch (Exception exc)
            {
                protocolExecuteEndTime = DateTime.Now;
                stopwatch.Stop();

                // Connect exceptions are kept out of statistics and error events but still
                // returned in result.Error.
                if (!(exc is CommunicationClientConnectException))
                {
                    TimeSpan protocolExecuteElapsedTime = stopwatch.Elapsed;
                    communicationStatistics.Add(false, protocolExecuteElapsedTime);
                    iOPort.Owner.CommunicationStatistics.Add(false, protocolExecuteElapsedTime);
                    iOPort.Owner.RaiseError(new PtlDeviceErrorEventArgs(client, exc));
                }
                result.Error = exc;
            }

            result.SetStatistics(communicationStatistics);

            return result;
        }

        #endregion internal methods
    }
}
