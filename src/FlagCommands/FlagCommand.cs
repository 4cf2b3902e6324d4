using System;
using Commands;
using Execution;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Protocol.Unicast;


namespace FlagCommands
{
    /// <summary>
    /// Classe contenente le informazioni di una richiesta di lettura completa da un dispositivo PTL.
    /// </summary>
    [Serializable]
    internal class FlagCommand : PtlCommand
    {
        /// <summary>
        /// This holds the value exposed by Flag. When it is true, a successful read does not mark
        /// the result as successful.
        /// </summary>
        private bool _areRequestedActiveCommands;
        private FlagCommand()
        {

        }

        /// <summary>
        /// Ottiene il flag del comando; se impostato, l'esecuzione non viene segnalata come riuscita.
        /// </summary>
        public bool Flag
        {
            get
            {
                return _areRequestedActiveCommands;
            }
        }

        /// <summary>
        /// Imposta il flag del comando.
        /// </summary>
        public void SetFlag(bool value)
        {
            this._areRequestedActiveCommands = value;
        }

        /// <summary>
        /// Inizializza una nuova istanza della classe FlagCommand.
        /// </summary>
        public FlagCommand(bool areRequestedActiveCommands)
        {
            this.SetFlag(areRequestedActiveCommands);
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
            // The cast to Rfid happens outside the try, so a device of another type throws instead
            // of being returned as an error result.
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

                FiveBlockReads.FiveBlockReadProtocol request = new FiveBlockReads.FiveBlockReadProtocol();

                ResponseModels.ProtocolResponse response = client.Execute<ResponseModels.ProtocolResponse>(pickTorch.Address, request);

                end = DateTime.Now;
                swatch.Stop();

                TimeSpan ts = swatch.Elapsed;
                stats.Add(true, ts);
                pickTorch.CommunicationStatistics.Add(true, ts);

                pickTorch.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client, request, start, end));

                // A null response still counts as a successful exchange, but no read event is
                // raised.
                if (response != null)
                {
                    // The read event reports the range 1 to 5, matching the five-block read
                    // request, together with the raw bytes of the response.
                    RfidReadEventargs args = new RfidReadEventargs(response.Strings, 1, 5, response.RawData);
                    pickTorch.OnReaded(args);
                }

                // Restituzione esito positivo
                if (!this.Flag)
                {
                    result.SetSuccess(true);
                }
                device.InError = false;
                // The 10 ms pause happens only after a successful exchange, and its time is not
                // included in the measured elapsed time.
                System.Threading.Thread.Sleep(10);
            }
            catch (Exception ex)
            {
                end = DateTime.Now;
                swatch.Stop();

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
