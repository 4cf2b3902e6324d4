/*
 * Sends a light on/off protocol through the base unicast path and, if the result reports success,
 * logs the channel, period and ratio that were sent. The base result is returned unchanged.
 */
using System;
using System.Globalization;
using Execution;
using LightOnOffProtocols;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Protocol.Unicast;
using Ptl.Device.Log;
using Ptl.Device.Properties;
using UnicastCommands;

namespace DisplayLighthouseCommands
{
	[Serializable]
	internal class DisplayLighthouseCommand : UnicastProtocolCommand
	{
		private DisplayLighthouseCommand()
		{
		}

		public DisplayLighthouseCommand(LightOnOffProtocol protocol) : base(protocol)
		{
		}

		internal override ExecutionResult Execute(PtlDevice device, ICommunicationClient client)
		{
			ExecutionResult result = base.Execute(device, client);

			if (result.GetSuccess())
			{
				string logSource = client.Name + "; " + device.Address.ToString();
				// The cast relies on Protocol holding the LightOnOffProtocol given to the public
				// constructor.
				LightOnOffProtocol lightOnOffProtocol = (LightOnOffProtocol)Protocol;
				string message = string.Format(CultureInfo.CurrentCulture, Resources.DisplayLighthouseSuccessfulResultFormat, new object[]
				{
					lightOnOffProtocol.Channel,
					lightOnOffProtocol.Period,
					lightOnOffProtocol.Ratio
				});
				Logger.Instance.Write(logSource, message, LogLevel.Information);
			}
			return result;
		}
	}
}
