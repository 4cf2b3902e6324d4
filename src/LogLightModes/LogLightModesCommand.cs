/*
 * Runs a LightModesCommand through the unicast base class. When that succeeds, it writes one
 * information log line that counts and lists every light whose color is not Off. On failure
 * nothing is logged, and in both cases the base result is returned unchanged.
 */
using System;
using System.Globalization;
using Execution;
using LightModeCommands;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Command;
using Ptl.Device.Communication.Protocol.Unicast;
using Ptl.Device.Log;
using Ptl.Device.Properties;
using UnicastCommands;

namespace LogLightModes
{
    [Serializable]
    class LogLightModesCommand : UnicastProtocolCommand
    {
        LogLightModesCommand()
        {
            
        }
        public LogLightModesCommand(LightModesCommand protocol):base(protocol)
        {
            
        }
        
        internal override ExecutionResult Execute(PtlDevice device, ICommunicationClient client)
        {
            ExecutionResult result = base.Execute(device, client);
            if (result.GetSuccess())
            {
                // The log source is the client name and the device address joined by a space.
                string clientName = String.Concat(client.Name, " ", device.Address);
                LightModesCommand protocol = (LightModesCommand)this.Protocol;
                int count = 0;
                string details = string.Empty;
                for (int i = 0; i < protocol.LightModes.Count; i++)
                {
                    LightMode light = protocol.LightModes[i];
                    // A null slot is read as LightMode.Default, so its color can be checked
                    // without a null dereference.
                    if (light == null)
                    {
                        light = LightMode.Default;
                    }
                    // Off lights are left out of both the count and the details, but i still
                    // advances, so each item keeps its list position. For example, with two slots
                    // where the first is Off and the second is lit, count is 1 and the single item
                    // is formatted with index 1.
                    if (light.Color != LightColor.Off)
                    {
                        count++;
                        details += String.Format(CultureInfo.CurrentCulture,
                                                 Resources.DisplayTeraSuccessfulResultItemFormat,
                                                 i, light.Color, light.Period, light.Ratio);
                    }
                }
                // The count and the joined item strings are formatted into one message in the
                // current culture.
                string msg = String.Format(CultureInfo.CurrentCulture, Resources.DisplayTeraSuccessfulResultFormat, count, details);
                Logger.Instance.Write(clientName, msg, LogLevel.Information);
            }
            return result;
        }
    }
}
