using System;
using System.Globalization;
using ByteSettingCommands;
using Execution;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Log;
using Ptl.Device.Properties;
using UnicastCommands;

namespace ClearInputPortCommands
{
    /// <summary>
    /// Denetleyici giriş Protokol temizlenir.
    /// </summary>
    [Serializable]
    class ClearInputPortLogged : UnicastProtocolCommand
    {
        #region constructors

        /// <summary>
        /// Serileştirme için kullanılan yapıcı.
        /// </summary>
        private ClearInputPortLogged()
        {
        }

        /// <summary>
        /// Giriş portu temizleme protokolü ile yeni bir örnek oluşturur.
        /// </summary>
        /// <param name="command">Yürütülecek giriş portu temizleme protokolü.</param>
        public ClearInputPortLogged(ByteSettingCommand command)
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
            // The base command does the exchange. Logging happens only on success, so failures are
            // left to the base command's handling.
            ExecutionResult result = base.Execute(ptlDevice, client);

            if (result.GetSuccess())
            {
                string logFormatString = client.Name + Global.LogInterface + ptlDevice.Address.ToString();
                // The byte value set on the command is read back as a port name, so the log names
                // the port that was cleared.
                InputPortName inputPortName = (InputPortName)((ByteSettingCommand)Protocol).Value;
                string resultFormatChar = Resources.ClearInputPortSuccessfulResultFormat;
                string message = string.Format(CultureInfo.CurrentCulture, resultFormatChar, inputPortName);

                Logger.Instance.Write(logFormatString, message, LogLevel.Information);
            }

            return result;
        }

        #endregion internal methods
    }
}
