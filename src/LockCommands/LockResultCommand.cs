using System;
using Execution;
using LockProtocols;
using Ptl.Device;
using Ptl.Device.Communication;
using UnicastCommands;

namespace LockCommands
{
    /// <summary>
    /// Classe contenente le informazioni per bloccare o sbloccare un dispositivo.
    /// </summary>
    [Serializable]
    internal class LockResultCommand : UnicastProtocolCommand
    {
        private LockResultCommand()
        {

        }

        /// <summary>
        /// Inizializza una nuova istanza della classe LockResultCommand.
        /// </summary>
        /// <param name="protocol">Il protocollo di blocco o sblocco da eseguire.</param>
        public LockResultCommand(UnicastLockProtocol protocol)
            : base(protocol)
        {
        }

        #region IUnicastRequest Membri di

        /// <summary>
        /// Esegue il protocollo e, in caso di successo, registra l'esito del blocco o dello sblocco.
        /// </summary>
        /// <param name="device">Dispositivo di tipo PtlDevice.</param>
        /// <param name="client">Client di comunicazione utilizzato per eseguire il protocollo.</param>
        /// <returns></returns>
        internal override ExecutionResult Execute(PtlDevice device, ICommunicationClient client)
        {
            // The base class handles validation, timing, events and errors. This override only
            // adds a log entry on success.
            ExecutionResult result = base.Execute(device, client);

            if (result.GetSuccess())
            {
                // This runs only on success, when base.Execute has already rejected a null device
                // and client.
                string logSource = client.Name + " - " + device.Address.ToString();
                // A lock status of 0 is logged as an unlock, and any other value as a lock.
                string msg = ((UnicastLockProtocol)this.Protocol).GetLockStatus() == 0
                    ? Ptl.Device.Properties.Resources.UnlockSuccessfulResult
                    : Ptl.Device.Properties.Resources.LockSuccessfulResult;
                Ptl.Device.Log.Logger.Instance.Write(logSource, msg, Ptl.Device.Log.LogLevel.Information);
            }

            return result;
        }

        #endregion
    }
}
