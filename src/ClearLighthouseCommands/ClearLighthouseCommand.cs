/*
 * Sends a port-address command through the base unicast path and, if it succeeds, logs an
 * information message that includes the command's Offset. The base result is returned as is,
 * whether or not it succeeded.
 */
using System;
using System.Globalization;
using ClearCommands;
using Execution;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Protocol.Unicast;
using Ptl.Device.Log;
using Ptl.Device.Properties;
using UnicastCommands;

namespace ClearLighthouseCommands
{
	[Serializable]
	internal class ClearLighthouseCommand : UnicastProtocolCommand
	{
		private ClearLighthouseCommand()
		{
		}

		public ClearLighthouseCommand(PortAddressCommand protocol) : base(protocol)
		{
		}

		internal override ExecutionResult Execute(PtlDevice device, ICommunicationClient client)
		{
			ExecutionResult result = base.Execute(device, client);

			if (result.GetSuccess())
			{
				string logSource = client.Name + "; " + device.Address.ToString();
				// Protocol is cast back to PortAddressCommand, the type the public constructor
				// accepts, so its Offset can fill the log format.
				PortAddressCommand portAddressCommand = (PortAddressCommand)Protocol;
				string message = string.Format(CultureInfo.CurrentCulture, Resources.ClearLighthouseSuccessfulResultFormat, new object[]
				{
					portAddressCommand.Offset
				});
				Logger.Instance.Write(logSource, message, LogLevel.Information);
			}
			return result;
		}
	}
}
