using System;
using Execution;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Log;
using Ptl.Device.Properties;
using UnicastCommands;

namespace ClearStatusCommands
{
    /// <summary>
    /// Durum temizleme protokolü.
    /// </summary>
    [Serializable]
    class ClearStatusLogged : UnicastProtocolCommand
    {
        #region constructors

        /// <summary>
        /// Serileştirme için kullanılan yapıcı.
        /// </summary>
        private ClearStatusLogged()
        {
        }

        /// <summary>
        /// Durum temizleme protokolü ile yeni bir örnek oluşturur.
        /// </summary>
        /// <param name="protocol">Yürütülecek durum temizleme protokolü.</param>
        public ClearStatusLogged(ClearLightsProtocol protocol)
            : base(protocol)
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
            // Only a successful clear is logged. A failed clear returns the base result unchanged.
            ExecutionResult result = base.Execute(ptlDevice, client);
            if (result.GetSuccess())
            {
                string logFormatString = client.Name + Global.LogInterface + ptlDevice.Address.ToString();
                string message = Resources.ClearStatusSuccessfulResult;
                Logger.Instance.Write(logFormatString, message, LogLevel.Information);
            }

            return result;
        }

        #endregion internal methods
    }
}
