/*
 * Runs a LightModesProtocol through the unicast base class. When that succeeds, it writes one
 * information log line that counts and lists the lights whose color is not Off. On failure nothing
 * is logged, and in both cases the base result is returned unchanged.
 */
using System;
using System.Globalization;
using Execution;
using LightModeBuilding;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Command;
using Ptl.Device.Communication.Protocol.Unicast;
using Ptl.Device.Log;
using Ptl.Device.Properties;
using UnicastCommands;

namespace LogLightModesAlt
{
    [Serializable]
    class LogLightModesAltCommand : UnicastProtocolCommand
    {
        LogLightModesAltCommand()
        {
            
        }
        public LogLightModesAltCommand(LightModesProtocol protocol):base(protocol)
        {
            
        }
        
        internal override ExecutionResult Execute(PtlDevice device, ICommunicationClient client)
        {
            ExecutionResult result = base.Execute(device, client);
            if (result.GetSuccess())
            {
                string clientName = String.Concat(client.Name, " ", device.Address);
                LightModesProtocol protocol = (LightModesProtocol)this.Protocol;
                int count = 0;
                string details = string.Empty;
                // GetLightModes() is called for each bound check and each element read, so the
                // indexing relies on it returning the same contents on every call.
                for (int i = 0; i < protocol.GetLightModes().Count; i++)
                {
                    LightMode light = protocol.GetLightModes()[i];
                    // A null slot is read as LightMode.Default, so its color can be checked
                    // safely.
                    if (light == null)
                    {
                        light = LightMode.Default;
                    }
                    // Off lights are skipped, but their index still counts. For example, a list of
                    // three where only the third is lit gives count 1 and one item with index 2.
                    if (light.Color != LightColor.Off)
                    {
                        count++;
                        details += String.Format(CultureInfo.CurrentCulture,
                                                 Resources.DisplayTeraSuccessfulResultItemFormat,
                                                 i, light.Color, light.Period, light.Ratio);
                    }
                }
                string msg = String.Format(CultureInfo.CurrentCulture, Resources.DisplayTeraSuccessfulResultFormat, count, details);
                // The log source is the client name plus the device address, separated by a space.
                Logger.Instance.Write(clientName, msg, LogLevel.Information);
            }
            return result;
        }
    }
}
