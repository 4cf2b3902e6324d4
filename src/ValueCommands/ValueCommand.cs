using System;
using Commands;
using Execution;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Protocol.Unicast;

namespace ValueCommands
{
    /// <summary>
    /// Classe contenente le informazioni per l'invio di un testo a un dispositivo PTL.
    /// </summary>
    [Serializable]
    internal class ValueCommand : PtlCommand
    {
        private string _value;

        /// <summary>
        /// Inizializza una nuova istanza della classe ValueCommand.
        /// </summary>
        /// <param name="value">Il valore da inviare al dispositivo.</param>
        public ValueCommand(string value)
        {
            // The value is stored without validation. Null or empty strings reach the request
            // unchanged.
            this.Value = value;
        }

        /// <summary>
        /// Ottiene il valore da inviare al dispositivo.
        /// </summary>
        public string Value
        {
            get
            {
                return this._value;
            }
            private set
            {
                this._value = value;
            }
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
            // The device must be an Rfid. A different type throws from the cast before any
            // statistics are recorded.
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

                TextPayloadCommands.TextPayloadCommand request = new TextPayloadCommands.TextPayloadCommand();
                // The value is sent through the text payload request, not through a numeric
                // request.
                request.Text = this.Value;

                client.Execute(pickTorch.Address, request);

                end = DateTime.Now;
                swatch.Stop();

                TimeSpan ts = swatch.Elapsed;
                stats.Add(true, ts);
                pickTorch.CommunicationStatistics.Add(true, ts);

                pickTorch.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client, request, start, end));

                // Restituzione esito positivo
                result.SetSuccess(true);
                // InError is cleared only after a successful exchange and its execute event.
                device.InError = false;
            }
            catch (Exception ex)
            {
                end = DateTime.Now;
                swatch.Stop();

                // A connection failure is excluded from statistics and error events but is still
                // returned in result.Error.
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
