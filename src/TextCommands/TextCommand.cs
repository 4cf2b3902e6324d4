using System;
using Commands;
using Execution;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Protocol.Unicast;

namespace TextCommands
{
    /// <summary>
    /// Classe contenente le informazioni per l'invio di una stringa di bit a un dispositivo PTL.
    /// </summary>
    [Serializable]
    internal class TextCommand : PtlCommand
    {
        private string _text;

        /// <summary>
        /// Inizializza una nuova istanza della classe TextCommand.
        /// </summary>
        /// <param name="text">La stringa da inviare al dispositivo.</param>
        public TextCommand(string text)
        {
            // No null check is made here. A null text is sent to the device as is.
            this.Text = text;
        }

        /// <summary>
        /// Ottiene la stringa da inviare al dispositivo.
        /// </summary>
        public string Text
        {
            get
            {
                return this._text;
            }
            private set
            {
                this._text = value;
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
            // The device must be an Rfid. The cast is outside the try, so a wrong type throws
            // instead of producing an error result.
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

                BitStringCommands.BitStringCommand request = new BitStringCommands.BitStringCommand();
                // The text is passed as the bit string unchanged; any checking of its format is
                // left to the request or the client.
                request.BitString = this.Text;

                client.Execute(pickTorch.Address, request);

                end = DateTime.Now;
                swatch.Stop();

                TimeSpan ts = swatch.Elapsed;
                stats.Add(true, ts);
                pickTorch.CommunicationStatistics.Add(true, ts);

                pickTorch.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client, request, start, end));

                // Restituzione esito positivo
                result.SetSuccess(true);
                // InError is reset only on success. A failed send does not change it.
                device.InError = false;
            }
            catch (Exception ex)
            {
                end = DateTime.Now;
                swatch.Stop();

                // Connection exceptions are not counted in the statistics and raise no error
                // event. Only the returned result carries them.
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
