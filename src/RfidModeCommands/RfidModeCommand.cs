using System;
using Commands;
using Execution;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Protocol.Unicast;


namespace RfidModeCommands
{
    /// <summary>
    /// Classe contenente le istruzioni relative al protocollo di impostazione della modalità, per i dispositivi PTL.
    /// </summary>
    [Serializable]
    internal class RfidModeCommand : PtlCommand
    {
        /// <summary>
        /// La modalità da impostare nel dispositivo PTL.
        /// </summary>
        private byte _mode = 0x05;

        /// <summary>
        /// Ottiene la modalità da impostare nel dispositivo (valori ammessi da 0 a 5).
        /// </summary>
        public byte Mode
        {
            get
            {
                return this._mode;
            }
            private set
            {
                // Values above 5 are silently ignored, so the mode stays at the previous value.
                // From the constructor that is the default 0x05. For example, new
                // RfidModeCommand(9) sends mode 5.
                if (value >= 0x00 && value <= 0x05)
                {
                    this._mode = value;
                    return;
                }
            }
        }

        /// <summary>
        /// Inizializza una nuova istanza della classe RfidModeCommand.
        /// </summary>
        /// <param name="key">La modalità da impostare nel dispositivo.</param>
        public RfidModeCommand(byte key)
        {
            this.Mode = key;
        }

        #region IUnicastRequest Membri di

        /// <summary>
        /// Esegue il protocollo, interpretando il dispositivo passato come PickTorch.
        /// </summary>
        /// <param name="device">Dispositivo di tipo PtlDevice.</param>
        /// <param name="client">Client di comunicazione utilizzato per eseguire il protocollo.</param>
        /// <returns></returns>
        internal override ExecutionResult Execute(PtlDevice device, ICommunicationClient client)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }
            if (client == null)
            {
                throw new ArgumentNullException("client");
            }
            
            // Variabile di ritorno del metodo => Contiente le informazioni relative alla procedura di esecuzione del protocollo
            ExecutionResult result = new ExecutionResult();
            // The device must be an Rfid. Otherwise the cast throws before the try, and no
            // statistics or events are recorded.
            Rfid pickTorch = (Rfid)device;


            CommunicationStatistics stats = new CommunicationStatistics();
            DateTime start = DateTime.Now;
            DateTime end = DateTime.Now;
            System.Diagnostics.Stopwatch swatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                start = DateTime.Now;
                swatch.Reset();
                swatch.Start();

                ModeSettings.ModeSetProtocol modeRequest = new ModeSettings.ModeSetProtocol();
                // The validated Mode is copied into the request, so the device only ever receives
                // a value from 0 to 5.
                modeRequest.Mode = this.Mode;

                client.Execute(pickTorch.Address, modeRequest);

                end = DateTime.Now;
                swatch.Stop();

                TimeSpan ts = swatch.Elapsed;
                stats.Add(true, ts);
                pickTorch.CommunicationStatistics.Add(true, ts);

                pickTorch.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client, modeRequest, start, end));

                // Restituzione esito positivo
                result.SetSuccess(true);
                device.InError = false;
            }
            catch (Exception ex)
            {
                end = DateTime.Now;
                swatch.Stop();

                // A connection exception is not counted as a failed exchange. Only the error
                // result is returned to the caller.
                if (!(ex is CommunicationClientConnectException))
                {
                    TimeSpan ts = swatch.Elapsed;
                    stats.Add(false, ts);
                    pickTorch.CommunicationStatistics.Add(false, ts);

                    pickTorch.RaiseError(new PtlDeviceErrorEventArgs(client, ex));
                }
                result.Error = ex;
            }
            result.SetStatistics(stats);
            return result;
        }

        #endregion
    }
}
