/*
 * Reads the button state of a Ptl900U device, raises an OK or Fn press event when a press is
 * reported, and then sends a clear-state command, logging both steps. Two fields carry state
 * across calls on the same instance. collectResult stops further reads once a press has been
 * collected. clearResult marks a clear that is still owed, so a clear that threw is retried on the
 * next call without reading the buttons again. The result is successful only when a press was
 * collected and its clear has completed.
 */
using System;
using System.Diagnostics;
using ButtonStateModels;
using ButtonStateProtocols;
using ClearStateCommands;
using Commands;
using Execution;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Log;
using Ptl.Device.Properties;

namespace Ptl900UCommands
{
    /// <summary>
    /// PTL denetleyicisi ile PTL EkranIletişimi.
    /// </summary>
    [Serializable]
    class Collect900UCommand : PtlCommand
    {
        /// <summary>
        /// Set once a read reports a press. Nothing in this class sets it back to false, so after a
        /// full cycle later calls skip the read and report success without sending anything.
        /// </summary>
        private Boolean collectResult = false;
        /// <summary>
        /// True from a collected press until a clear completes without throwing.
        /// </summary>
        private Boolean clearResult = false;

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

            // The cast runs outside the try block, so a device of another type throws
            // InvalidCastException to the caller.
            Ptl900U ptl900U = (Ptl900U)ptlDevice;            
            string logFormatString = client.Name + Global.LogInterface + ptlDevice.Address.ToString();

            CommunicationStatistics communicationStatistics = new CommunicationStatistics();

            DateTime executeStartTime = DateTime.Now;
            DateTime protocolExecuteEndTime = DateTime.Now;
            Stopwatch stopwatch = Stopwatch.StartNew();
            try
            {
                // The buttons are read only while no press has been collected.
                if (this.collectResult == false)
                {
                    executeStartTime = DateTime.Now;
                    stopwatch.Reset();
                    stopwatch.Start();
                    ButtonStateProtocol state900UWithoutDisplayProtocol = new ButtonStateProtocol();
                    ButtonState buttonState = client.Execute<ButtonState>(ptl900U.Address, state900UWithoutDisplayProtocol);
                    // Pressed marks that a press was read. When it is false, nothing is cleared
                    // and the result stays unsuccessful.
                    this.collectResult = buttonState.GetPressed();
                    protocolExecuteEndTime = DateTime.Now;
                    stopwatch.Stop();
                    TimeSpan protocolExecuteElapsedTime = stopwatch.Elapsed;
                    communicationStatistics.Add(true, protocolExecuteElapsedTime);
                    ptl900U.CommunicationStatistics.Add(true, protocolExecuteElapsedTime);

                    // The protocol-executed event for the read is raised before any press event.
                    ptl900U.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client, state900UWithoutDisplayProtocol, executeStartTime, protocolExecuteEndTime));

                    if (this.collectResult == true)
                    {
                        // Set before the press events are raised. If raising one throws, the catch
                        // records a failure, but the next call skips the read and goes straight to
                        // the clear.
                        this.clearResult = true;
                        // An OK press takes priority over an Fn press, so at most one press event is
                        // raised per collect.
                        if (buttonState.GetOkPressed())
                        {
                            ptl900U.RaisePressedWithoutDisplay();
                        }
                        else if (buttonState.GetFnPressed()) 
                        {
                            ptl900U.RaiseFnPressedWithoutDisplay();
                        }

                        string message = Resources.Collect900UWithoutDisplaySuccessfulResult;
                        Logger.Instance.Write(logFormatString, message, LogLevel.Information);
                    }
                }

                if (this.clearResult) 
                {
                    executeStartTime = DateTime.Now;
                    stopwatch.Reset();
                    stopwatch.Start();
                    ClearStateCommand clear900UWithoutDisplayProtocol = new ClearStateCommand();
                    client.Execute(ptl900U.Address, clear900UWithoutDisplayProtocol);
                    protocolExecuteEndTime = DateTime.Now;
                    stopwatch.Stop();
                    TimeSpan protocolExecuteElapsedTime = stopwatch.Elapsed;
                    communicationStatistics.Add(true, protocolExecuteElapsedTime);
                    ptl900U.CommunicationStatistics.Add(true, protocolExecuteElapsedTime);

                    ptl900U.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client, clear900UWithoutDisplayProtocol, executeStartTime, protocolExecuteEndTime));

                    // Reset only after the clear returns, so an exception in the clear keeps it
                    // pending for the next call.
                    this.clearResult = false;

                    string message = Resources.Clear900USuccessfulResult;
                    Logger.Instance.Write(logFormatString, message, LogLevel.Information);
                }

                // A read that reports no press leaves collectResult false, so the result is
                // unsuccessful but carries no Error.
                if (this.collectResult == true && this.clearResult == false)
                {
                    result.SetSuccess(true);
                }

                // InError is cleared on every call that ends without an exception, including one
                // where no press was read.
                ptlDevice.InError = false;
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
                    ptl900U.CommunicationStatistics.Add(false, protocolExecuteElapsedTime);
                    ptl900U.RaiseError(new PtlDeviceErrorEventArgs(client, exc));
                }
                result.Error = exc;
            }

            result.SetStatistics(communicationStatistics);

            return result;
        }

        #endregion internal methods
    }
}
