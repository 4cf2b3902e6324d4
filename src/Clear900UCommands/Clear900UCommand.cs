/*
 * Runs a status-protocol command through the base unicast path and, when the result reports
 * success, logs a fixed success message under a source made of the client name and device address.
 * The base result is passed back unchanged.
 */
using System;
using Execution;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Protocol.Unicast;
using Ptl.Device.Log;
using Ptl.Device.Properties;
using StatusProtocols;
using UnicastCommands;

namespace Clear900UCommands
{
	[Serializable]
	internal class Clear900UCommand : UnicastProtocolCommand
	{
		private Clear900UCommand()
		{
		}

		public Clear900UCommand(StatusProtocol protocol) : base(protocol)
		{
		}

		internal override ExecutionResult Execute(PtlDevice device, ICommunicationClient client)
		{
			ExecutionResult result = base.Execute(device, client);

			if (result.GetSuccess())
			{
				string logSource = client.Name + "; " + device.Address.ToString();
				string message = Resources.Clear900USuccessfulResult;
				Logger.Instance.Write(logSource, message, LogLevel.Information);
			}
			return result;
		}
	}
}
