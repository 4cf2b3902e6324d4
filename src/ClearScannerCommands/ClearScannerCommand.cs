/*
 * Runs a device-type setting protocol through the base unicast path and, only on a successful
 * result, logs a fixed scanner-cleared message tagged with the client name and device address. A
 * failed result is returned without logging here.
 */
using System;
using DeviceTypeSettingProtocols;
using Execution;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Protocol.Unicast;
using Ptl.Device.Log;
using Ptl.Device.Properties;
using UnicastCommands;

namespace ClearScannerCommands
{
	[Serializable]
	internal class ClearScannerCommand : UnicastProtocolCommand
	{
		private ClearScannerCommand()
		{
		}

		public ClearScannerCommand(DeviceTypeSettingProtocol protocol) : base(protocol)
		{
		}

		internal override ExecutionResult Execute(PtlDevice device, ICommunicationClient client)
		{
			ExecutionResult result = base.Execute(device, client);

			if (result.GetSuccess())
			{
				string logSource = client.Name + "; " + device.Address.ToString();
				string message = Resources.ClearScannerSuccessfulResult;
				Logger.Instance.Write(logSource, message, LogLevel.Information);
			}
			return result;
		}
	}
}
