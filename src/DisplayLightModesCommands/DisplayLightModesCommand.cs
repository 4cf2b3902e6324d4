/*
 * Runs a light-command protocol through the base unicast path and, on success, logs how many light
 * modes have a nonzero color, with a compact description of each.
 */
using System;
using System.Globalization;
using Execution;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Command;
using Ptl.Device.Communication.Protocol.Unicast;
using Ptl.Device.Log;
using Ptl.Device.Properties;
using UnicastCommands;

namespace DisplayLightModesCommands
{
	[Serializable]
	internal class DisplayLightModesCommand : UnicastProtocolCommand
	{

		public DisplayLightModesCommand()
		{
		}

		public DisplayLightModesCommand(LightCommandProtocol protocol) : base(protocol)
		{
		}

		internal override ExecutionResult Execute(PtlDevice device, ICommunicationClient client)
		{
			ExecutionResult result = base.Execute(device, client);

			if (result.GetSuccess())
			{
				string logSource = client.Name + "; " + device.Address.ToString();
				LightCommandProtocol lightCommandProtocol = (LightCommandProtocol)Protocol;
				int count = 0;
				string text = string.Empty;
				// GetLightModes and GetDurations are read with the same index, so the durations
				// list must be at least as long as the light modes list.
				for (int j = 0; j < lightCommandProtocol.GetLightModes().Count; j++)
				{
					LightMode lightMode = lightCommandProtocol.GetLightModes()[j];
					int duration = lightCommandProtocol.GetDurations()[j];
					// A null entry is treated as LightMode.Default. Only entries whose Color is
					// nonzero are counted and appended, each formatted as
					// "(index:color,period,ratio,duration)"; a list with no such entry logs a
					// count of 0 and an empty description.
					lightMode = (lightMode ?? LightMode.Default);
					if (lightMode.Color != 0)
					{
						count++;
						text += string.Format(CultureInfo.CurrentCulture, "({0}:{1},{2},{3},{4})", new object[]
						{
							j,
							lightMode.Color,
							lightMode.Period,
							lightMode.Ratio,
							duration
						});
					}
				}
				string message = string.Format(CultureInfo.CurrentCulture, Resources.SatelliteLightSuccessfulResultFormat, new object[]
				{
					count,
					text
				});
				Logger.Instance.Write(logSource, message, LogLevel.Information);
			}
			return result;
		}
	}
}
