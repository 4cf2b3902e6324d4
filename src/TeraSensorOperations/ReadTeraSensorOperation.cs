/*
 * Polls a tera sensor with a bit-string protocol, decodes the reply into per-channel values stored
 * in the device's statusValues, and raises a status-changed event for each channel whose value
 * differs from the previous poll. The first non-empty reply only seeds collectResult and raises no
 * change events. Statistics and error events follow the same timing and exception pattern used for
 * each protocol exchange.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Commands;
using Execution;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Protocol.Unicast;

namespace TeraSensorOperations
{
	[Serializable]
	internal class ReadTeraSensorOperation : PtlCommand
	{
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

			ExecutionResult result = new ExecutionResult();

			PtlTeraSensor ptlTeraSensor = (PtlTeraSensor)device;
			CommunicationStatistics communicationStatistics = new CommunicationStatistics();
			DateTime startTime = DateTime.Now;
			DateTime endTime = DateTime.Now;
			Stopwatch stopwatch = Stopwatch.StartNew();
			try
			{
				startTime = DateTime.Now;
				stopwatch.Reset();
				stopwatch.Start();

				BitStringProtocol bitStringProtocol = new BitStringProtocol();
				string text = client.Execute<string>(ptlTeraSensor.Address, bitStringProtocol);

				endTime = DateTime.Now;
				stopwatch.Stop();
				TimeSpan elapsed = stopwatch.Elapsed;
				communicationStatistics.Add(true, elapsed);
				ptlTeraSensor.CommunicationStatistics.Add(true, elapsed);
				ptlTeraSensor.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client, bitStringProtocol, startTime, endTime));
				// A snapshot is taken before statusValues is overwritten, so that changes can be
				// detected below.
				List<int> previousValues = new List<int>();
				for (int i = 0; i < ptlTeraSensor.statusValues.Count; i++)
				{
					int previousValue = ptlTeraSensor.statusValues[i];
					previousValues.Add(previousValue);
				}
				if (!string.IsNullOrEmpty(text))
				{
					List<int> currentValues = new List<int>();
					// MinorType is passed as the field width, the number of characters per value.
					int valueCount = (int)ptlTeraSensor.MinorType;
					currentValues = ParseStatusValues(text, valueCount, ptlTeraSensor.Offset);
					// Writes by index into statusValues, so statusValues must already hold at
					// least as many entries as the parse returns.
					for (int j = 0; j < currentValues.Count; j++)
					{
						ptlTeraSensor.statusValues[j] = currentValues[j];
					}
					// An empty collectResult marks the first read with data: that read only stores
					// the text.
					if (!string.IsNullOrEmpty(ptlTeraSensor.collectResult))
					{
						ptlTeraSensor.collectResult = text;
						for (int k = 0; k < currentValues.Count; k++)
						{
							int currentValue = currentValues[k];
							int previousValue = previousValues[k];
							if (currentValue != previousValue)
							{
								// A value that changed to 1 is reported as ZeroToOne; any other
								// new value, including an OR-combined value above 1, is reported
								// as OneToZero.
								if (currentValue == 1)
								{
									PtlTeraSensorStatusEventArgs e = new PtlTeraSensorStatusEventArgs(k, PtlTeraSensorStatus.ZeroToOne);
									ptlTeraSensor.RaiseStatusChanged(e);
								}
								else
								{
									PtlTeraSensorStatusEventArgs e = new PtlTeraSensorStatusEventArgs(k, PtlTeraSensorStatus.OneToZero);
									ptlTeraSensor.RaiseStatusChanged(e);
								}
							}
						}
					}
					else
					{
						ptlTeraSensor.collectResult = text;
					}
				}
				// Success is reported even for a null or empty reply, in which case the stored
				// values stay as they were.
				result.SetSuccess(true);
				device.InError = false;
			}
			catch (Exception ex)
			{
				endTime = DateTime.Now;
				stopwatch.Stop();
				if (!(ex is CommunicationClientConnectException))
				{
					TimeSpan elapsed = stopwatch.Elapsed;
					communicationStatistics.Add(false, elapsed);
					ptlTeraSensor.CommunicationStatistics.Add(false, elapsed);
					ptlTeraSensor.RaiseError(new PtlDeviceErrorEventArgs(client, ex));
				}
				result.Error = ex;
			}
			result.SetStatistics(communicationStatistics);
			return result;
		}

		private List<int> ParseStatusValues(string text, int width, int offset)
		{
			List<int> list = new List<int>();
			// Splits a 100-character span after offset into fixed-width fields. For example,
			// offset 4 and width 2 give (100-4)/2 = 48 fields at positions 4, 6, up to 98. Text
			// too short for the last field makes Substring throw.
			int count = (100 - offset) / width;

			int position = offset;
			for (int j = 0; j < count; j++)
			{
				int value = 0;
				string part = text.Substring(position, width);

				if (width == 1)
				{
					value = int.Parse(part);
				}
				else
				{
					for (int k = 0; k < width; k++)
					{
						// For widths above 1, the field's digits are combined by bitwise OR; for
						// example, "12" gives 1|2 = 3.
						value = (int.Parse(part[k].ToString()) | value);
					}
				}

				list.Add(value);
				position += width;
			}

			return list;
		}
	}
}
