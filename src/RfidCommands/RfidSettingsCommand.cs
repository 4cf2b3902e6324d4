/*
 * Holds a start and an end channel for an Rfid device and sends them in a single address range
 * exchange, timing it like the other device commands. The channel setters silently ignore values
 * outside their ranges. The end channel is checked against the start channel current at the time
 * it is set, so the start should be set first. Execute reads no reply value and succeeds whenever
 * the exchange completes without an exception.
 */
using System;
using System.Diagnostics;
using AddressRangeProtocols;
using Commands;
using Execution;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Properties;

namespace RfidCommands
{
    /// <summary>
    /// Rfid kanal ayarları protokolü.
    /// </summary>
    class RfidSettingsCommand : PtlCommand
    {
        #region private fields

        /// <summary>
        /// Both channels start at 1, the lowest start value SetStartChannel accepts.
        /// </summary>
        private byte startChannel = 1;
        private byte endChannel = 1;

        #endregion private fields

        #region public methods

        /// <summary>
        /// Başlangıç kanalını döndürür.
        /// </summary>
        /// <returns>Başlangıç kanalı.</returns>
        public Byte GetStartChannel()
        {
            return this.startChannel;
        }

        /// <summary>
        /// Başlangıç kanalını ayarlar.
        /// </summary>
        /// <param name="value">Başlangıç kanalı.</param>
        public void SetStartChannel(Byte value)
        {
            // Accepts 1 to 32. Any other value leaves the current start unchanged.
            if (value > 0 && value < 33)
            {
                this.startChannel = value;
            }
        }

        /// <summary>
        /// Bitiş kanalını döndürür.
        /// </summary>
        /// <returns>Bitiş kanalı.</returns>
        public Byte GetEndChannel()
        {
            return this.endChannel;
        }

        /// <summary>
        /// Bitiş kanalını ayarlar.
        /// </summary>
        /// <param name="value">Bitiş kanalı.</param>
        public void SetEndChannel(Byte value)
        {
            // The byte sum is computed as int, so it cannot wrap. Because the start is at least 1,
            // the first test always holds and the rule becomes start + value ≤ 33. With start 1,
            // values 0 to 32 are accepted; with start 32, only 0 and 1 are. Changing the start
            // later does not recheck a stored end.
            if (((this.startChannel + value) > 0) && ((this.startChannel + value) < 34))
            {
                this.endChannel = value;
            }
        }
        #endregion public methods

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

            // The cast runs outside the try block, so a device that is not an Rfid throws
            // InvalidCastException to the caller instead of into result.Error.
            Rfid rfid = (Rfid)ptlDevice;

            CommunicationStatistics communicationStatistics = new CommunicationStatistics();

            DateTime executeStartTime = DateTime.Now;
            DateTime protocolExecuteEndTime = DateTime.Now;
            Stopwatch stopwatch = Stopwatch.StartNew();
            try
            {
                executeStartTime = DateTime.Now;
                stopwatch.Reset();
                stopwatch.Start();
                AddressRangeProtocol protocol = new AddressRangeProtocol();
                // The channels sent are the values stored when Execute runs, after any rejected
                // setter calls have been ignored.
                protocol.SetStartAddress(this.GetStartChannel());
                protocol.SetEndAddress(this.GetEndChannel());
                // The non-generic Execute is used, so no reply value is read from the device.
                client.Execute(rfid.Address, protocol);
                protocolExecuteEndTime = DateTime.Now;
                stopwatch.Stop();
                TimeSpan protocolExecuteElapsedTime = stopwatch.Elapsed;
                communicationStatistics.Add(true, protocolExecuteElapsedTime);
                rfid.CommunicationStatistics.Add(true, protocolExecuteElapsedTime);

                rfid.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client, protocol, executeStartTime, protocolExecuteEndTime));
                result.SetSuccess(true);

                // InError is cleared only when the exchange completed without an exception.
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
                    rfid.CommunicationStatistics.Add(false, protocolExecuteElapsedTime);
                    rfid.RaiseError(new PtlDeviceErrorEventArgs(client, exc));
                }
                result.Error = exc;
            }

            result.SetStatistics(communicationStatistics);

            return result;
        }

        #endregion internal methods
    }
}
