using System;
using Commands;
using Execution;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Protocol.Unicast;

namespace UnicastCommands
{
    /// <summary>
    /// Classe base per i comandi che eseguono un protocollo unicast già costruito su un dispositivo PTL.
    /// </summary>
    [Serializable]
    internal abstract class UnicastProtocolCommand : PtlCommand
    {
        /// <summary>
        /// Il protocollo da eseguire.
        /// </summary>
        private readonly IUnicastProtocol _protocol;

        /// <summary>
        /// Ottiene il protocollo da eseguire.
        /// </summary>
        public IUnicastProtocol Protocol
        {
            get
            {
                return this._protocol;
            }
        }

        /// <summary>
        /// This constructor leaves the protocol null, and Execute passes that protocol to the
        /// client without checking it.
        /// </summary>
        protected UnicastProtocolCommand()
        {

        }

        /// <summary>
        /// Inizializza una nuova istanza della classe UnicastProtocolCommand.
        /// </summary>
        /// <param name="protocol">Il protocollo da eseguire.</param>
        protected UnicastProtocolCommand(IUnicastProtocol protocol)
        {
            // A null protocol is rejected here, so commands built through this constructor always
            // have something to execute.
            if (protocol == null)
            {
                throw new ArgumentNullException("protocol");
            }

            this._protocol = protocol;
        }

        #region IUnicastRequest Membri di

        /// <summary>
        /// Esegue il protocollo sul dispositivo passato.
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

            CommunicationStatistics stats = new CommunicationStatistics();
            DateTime start = DateTime.Now;
            DateTime end = DateTime.Now;
            System.Diagnostics.Stopwatch swatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                start = DateTime.Now;
                swatch.Reset();
                swatch.Start();

                // The base class works on any PtlDevice without casting, so derived commands need
                // no specific device type.
                client.Execute(device.Address, this._protocol);

                end = DateTime.Now;
                swatch.Stop();

                TimeSpan ts = swatch.Elapsed;
                stats.Add(true, ts);
                device.CommunicationStatistics.Add(true, ts);

                device.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client, this._protocol, start, end));

                // Restituzione esito positivo
                result.SetSuccess(true);
                // The success flag and InError are set only after the execute event has been
                // raised.
                device.InError = false;
            }
            catch (Exception ex)
            {
                end = DateTime.Now;
                swatch.Stop();

                // Connection failures skip the statistics and the error event but are still stored
                // in result.Error.
                if (!(ex is CommunicationClientConnectException))
                {
                    TimeSpan ts = swatch.Elapsed;
                    stats.Add(false, ts);
                    device.CommunicationStatistics.Add(false, ts);

                    device.RaiseError(new PtlDeviceErrorEventArgs(client, ex));
                }
                result.Error = ex;
            }
            result.SetStatistics(stats);
            return result;
        }

        #endregion
    }
}
