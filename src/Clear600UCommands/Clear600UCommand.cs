/*
 * Runs a clear-mode request through the base unicast command path and, only when the returned
 * result reports success, writes an information log entry naming the clear mode that was sent. The
 * base result is returned unchanged.
 */
using System;
using System.Globalization;
using ClearModeProtocols;
using Execution;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Protocol.Unicast;
using Ptl.Device.Log;
using Ptl.Device.Properties;
using UnicastCommands;

namespace Clear600UCommands
{
	[Serializable]
	internal class Clear600UCommand : UnicastProtocolCommand
	{
		private Clear600UCommand()
		{
		}

		public Clear600UCommand(ClearModeProtocol protocol) : base(protocol)
		{
		}

		internal override ExecutionResult Execute(PtlDevice device, ICommunicationClient client)
		{
			ExecutionResult result = base.Execute(device, client);

			if (result.GetSuccess())
			{
				string logSource = client.Name + "; " + device.Address.ToString();
				// The cast relies on Protocol being a ClearModeProtocol, the type the public
				// constructor takes, so its Mode can fill the format resource.
				ClearModeProtocol clearModeProtocol = (ClearModeProtocol)Protocol;
				string message = string.Format(CultureInfo.CurrentCulture, Resources.Clear600USuccessfulResultFormat, new object[]
				{
					clearModeProtocol.Mode
				});
				Logger.Instance.Write(logSource, message, LogLevel.Information);
			}
			return result;
		}
	}
}
