using System;
using Execution;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Log;
using Ptl.Device.Properties;
using FixedSequenceCommands;
using UnicastCommands;

namespace ClearTeraCommands
{
    /// <summary>
    /// Tera temizleme protokolü.
    /// </summary>
    [Serializable]
    class ClearTeraLogged : UnicastProtocolCommand
    {
        #region constructors

        /// <summary>
        /// Serileştirme için kullanılan yapıcı.
        /// </summary>
        private ClearTeraLogged()
        {
        }

        /// <summary>
        /// Tera temizleme protokolü ile yeni bir örnek oluşturur.
        /// </summary>
        /// <param name="command">Yürütülecek tera temizleme protokolü.</param>
        public ClearTeraLogged(FixedSequenceCommand command)
            : base(command)
        {
        }

        #endregion constructors

        #region internal methods

        /// <summary>
        /// Protokolü yürütür.
        /// </summary>
        /// <param name="ptlDevice">Protokol çift tarafından yürütülecek aygıt.</param>
        /// <param name="client">Protokolü işlemek için haberleşme arayüzü.</param>
        /// <returns>Aygıt ile haberleşme sonucu.</returns>
        internal override ExecutionResult Execute(PtlDevice ptlDevice, ICommunicationClient client)
        {
            // Success logging wraps the base unicast execution, and the result is returned
            // unchanged either way.
            ExecutionResult result = base.Execute(ptlDevice, client);
            if (result.GetSuccess())
            {
                string logFormatString = client.Name + Global.LogInterface + ptlDevice.Address.ToString();
                string message = Resources.ClearTeraSuccessfulResult;
                Logger.Instance.Write(logFormatString, message, LogLevel.Information);
            }

            return result;
        }

        #endregion internal methods
    }
}
