using System;
using Commands;
using Execution;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Protocol.Unicast;

namespace IndexCommands
{
    /// <summary>
    /// Classe contenente le informazioni per l'invio di un indice a un dispositivo PTL di tipo THS.
    /// </summary>
    [Serializable]
    internal class IndexCommand : PtlCommand
    {
        private ushort _index;

        /// <summary>
        /// Ottiene l'indice da inviare al dispositivo.
        /// </summary>
        public ushort Index
        {
            get
            {
                return this._index;
            }
            private set
            {
                this._index = value;
            }
        }

        /// <summary>
        /// Inizializza una nuova istanza della classe IndexCommand.
        /// </summary>
        /// <param name="index">L'indice da inviare al dispositivo.</param>
        public IndexCommand(ushort index)
        {
            // Any ushort from 0 to 65535 is accepted. No range check is made before sending.
            this.Index = index;
        }

        #region IUnicastRequest Membri di

        /// <summary>
        /// Esegue il protocollo, interpretando il dispositivo passato come PtlTHS.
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
            // The device must be a PtlTHS. The cast is outside the try, so any other type throws
            // straight to the caller.
            PtlTHS ths = (PtlTHS)device;


            CommunicationStatistics stats = new CommunicationStatistics();
            DateTime start = DateTime.Now;
            DateTime end = DateTime.Now;
            System.Diagnostics.Stopwatch swatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                start = DateTime.Now;
                swatch.Reset();
                swatch.Start();

                ShortValueCommands.ShortValueCommand request = new ShortValueCommands.ShortValueCommand();
                // The index goes out as the request's short value, unchanged.
                request.Value = this.Index;

                client.Execute(ths.Address, request);

                end = DateTime.Now;
                swatch.Stop();

                TimeSpan ts = swatch.Elapsed;
                stats.Add(true, ts);
                ths.CommunicationStatistics.Add(true, ts);

                ths.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client, request, start, end));

                // Restituzione esito positivo
                result.SetSuccess(true);
                // InError is reset only on success. After a failure the device keeps its previous
                // error state.
                device.InError = false;
            }
            catch (Exception ex)
            {
                end = DateTime.Now;
                swatch.Stop();

                // Connection failures are not counted and raise no error event. Only result.Error
                // records them.
                if (!(ex is CommunicationClientConnectException))
                {
                    TimeSpan ts = swatch.Elapsed;
                    stats.Add(false, ts);
                    ths.CommunicationStatistics.Add(false, ts);

                    ths.RaiseError(new PtlDeviceErrorEventArgs(client, ex));
                }
                result.Error = ex;
            }
            result.SetStatistics(stats);
            return result;
        }

        #endregion
    }
}
