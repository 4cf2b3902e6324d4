/*
 * Reads a barcode from a scanner port in up to two protocol exchanges, keeping progress in fields
 * so that repeated calls can resume. A device query returns the barcode. A non-empty barcode
 * raises the scanned-barcode event, is logged with control characters escaped, and queues a
 * device-type setting protocol that is sent next. Each exchange is timed into per-call and
 * owner-device statistics. Success is reported only once a barcode is held and no clear is still
 * owed.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using Commands;
using DeviceQueryProtocols;
using DeviceTypeSettingProtocols;
using Execution;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Protocol.Unicast;
using Ptl.Device.Log;
using Ptl.Device.Properties;

namespace ScannerOperations
{
	[Serializable]
	internal class ScannerReadOperation : PtlCommand
	{
		/// <summary>
		/// barcode and clearPending persist between calls; barcode is never reset here, so once a
		/// barcode is read, later calls skip the query.
		/// </summary>
		private string barcode;
		private bool clearPending;

		internal override ExecutionResult Execute(IOPort port, ICommunicationClient client)
		{
			if (port == null)
			{
				throw new ArgumentNullException("port");
			}
			if (client == null)
			{
				throw new ArgumentNullException("client");
			}

			ExecutionResult result = new ExecutionResult();

			Scanner scanner = (Scanner)port;
			string logSource = client.Name + "; " + port.Owner.Address.ToString();
			CommunicationStatistics communicationStatistics = new CommunicationStatistics();
			DateTime startTime = DateTime.Now;
			DateTime endTime = DateTime.Now;
			Stopwatch stopwatch = Stopwatch.StartNew();
			try
			{
				// Until a barcode is held, each call queries the owner device; a null or empty
				// reply leaves the state unchanged for another attempt.
				if (string.IsNullOrEmpty(barcode))
				{
					startTime = DateTime.Now;
					stopwatch.Reset();
					stopwatch.Start();

					DeviceQueryProtocol queryProtocol = new DeviceQueryProtocol();
					queryProtocol.DeviceType = scanner.Owner.MajorType;

					barcode = client.Execute<string>(scanner.Owner.Address, queryProtocol);

					endTime = DateTime.Now;
					stopwatch.Stop();
					TimeSpan elapsed = stopwatch.Elapsed;

					communicationStatistics.Add(true, elapsed);
					scanner.Owner.CommunicationStatistics.Add(true, elapsed);

					scanner.Owner.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client, queryProtocol, startTime, endTime));

					if (!string.IsNullOrEmpty(barcode))
					{
						clearPending = true;
						scanner.RaiseScannedBarcode(new ScannedBarcodeEventArgs(barcode));

						string value = string.Empty;
						string message;
						string scanned = barcode;
						for (int j = 0; j < scanned.Length; j++)
						{
							char c = scanned[j];
							// Characters outside the printable range from space to tilde are
							// written as \x plus two lowercase hex digits; for example, a carriage
							// return (13) becomes \x0d. The byte cast keeps only the low eight
							// bits of the character.
							if (c < ' ' || '~' < c)
							{
								value += string.Format(CultureInfo.InvariantCulture, "\\x{0:x2}", new object[]
								{
									(byte)c
								});
							}
							else
							{
								value += c;
							}
						}
						message = string.Format(CultureInfo.CurrentCulture, Resources.CollectScannerSuccessfulResultFormat, new object[]
						{
							value
						});
						Logger.Instance.Write(logSource, message, LogLevel.Information);
					}
				}

				// Runs right after a fresh read, or on a later call if an earlier setting send
				// threw before clearPending was cleared.
				if (clearPending)
				{
					startTime = DateTime.Now;
					stopwatch.Reset();
					stopwatch.Start();

					DeviceTypeSettingProtocol settingProtocol = new DeviceTypeSettingProtocol();
					settingProtocol.DeviceType = scanner.Owner.MajorType;
					client.Execute(scanner.Owner.Address, settingProtocol);

					endTime = DateTime.Now;
					stopwatch.Stop();
					TimeSpan elapsed = stopwatch.Elapsed;

					communicationStatistics.Add(true, elapsed);
					scanner.Owner.CommunicationStatistics.Add(true, elapsed);

					scanner.Owner.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client, settingProtocol, startTime, endTime));

					clearPending = false;

					string message = Resources.ClearScannerSuccessfulResult;
					Logger.Instance.Write(logSource, message, LogLevel.Information);
				}

				// A call that reads nothing, or whose setting send fails, returns without success.
				if (!string.IsNullOrEmpty(barcode) && !clearPending)
				{
					result.SetSuccess(true);
				}

				// InError is cleared after any call that finishes without an exception, including
				// one that read nothing.
				scanner.Owner.InError = false;
			}
			catch (Exception ex)
			{
				endTime = DateTime.Now;
				stopwatch.Stop();
				if (!(ex is CommunicationClientConnectException))
				{
					TimeSpan elapsed = stopwatch.Elapsed;

					communicationStatistics.Add(false, elapsed);
					scanner.Owner.CommunicationStatistics.Add(false, elapsed);

					scanner.Owner.RaiseError(new PtlDeviceErrorEventArgs(client, ex));
				}
				result.Error = ex;
			}

			result.SetStatistics(communicationStatistics);
			return result;
		}
	}
}
