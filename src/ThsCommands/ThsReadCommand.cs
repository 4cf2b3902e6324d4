using System;
using Commands;
using Execution;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Protocol.Unicast;

namespace ThsCommands
{
    /// <summary>
    /// Classe contenente le informazioni di una richiesta di lettura di temperatura, umidità e intensità luminosa da un dispositivo PTL.
    /// </summary>
    internal class ThsReadCommand : PtlCommand
    {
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
            // The cast throws InvalidCastException outside the try, so a device that is not a
            // PtlTHS never reaches the statistics or error events.
            PtlTHS ths = (PtlTHS)device;



            CommunicationStatistics stats = new CommunicationStatistics();
            DateTime start = DateTime.Now;
            DateTime end = DateTime.Now;
            // The stopwatch is reset and restarted inside the try, so the time measured covers
            // only the request and not the setup above.
            System.Diagnostics.Stopwatch swatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                start = DateTime.Now;
                swatch.Reset();
                swatch.Start();
                
                SensorValues.SensorValueProtocol request = new SensorValues.SensorValueProtocol();

                // The reply is parsed as THS_Value. A failure here skips the success path and is
                // handled in the catch.
                THS_Value thsvalue = client.Execute<THS_Value>(ths.Address, request);

                end = DateTime.Now;
                swatch.Stop();

                TimeSpan ts = swatch.Elapsed;
                stats.Add(true, ts);
                ths.CommunicationStatistics.Add(true, ts);

                // The execute event fires only after the statistics are recorded, so listeners see
                // counts that already include this call.
                ths.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client, request, start, end));

                // Genero l'evento di notifica ricezione della temp, umid e int luminosa da parte del dispoisitivo
                THSEventArgs args = new THSEventArgs(thsvalue);
                ths.OnReadTHSValue(args);

                // Restituzione esito positivo
                result.SetSuccess(true);
                // InError is cleared only on success. The catch never sets it, so a failure leaves
                // the previous state unchanged.
                device.InError = false;
            }
            catch (Exception ex)
            {
                end = DateTime.Now;
                swatch.Stop();

                // Connection failures are left out of the statistics and raise no error event.
                // They are still returned through result.Error.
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
