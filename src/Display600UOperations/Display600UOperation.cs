/*
 * Drives a 600U device through a display-then-collect exchange that is executed repeatedly,
 * keeping its progress in instance fields between calls. The first call sends the display request
 * and copies its content, light and sound into the device's CurrentAppearance. When collecting is
 * enabled, later calls poll with a StateAckProtocol until the device acknowledges, then send a
 * button-mode clear. Every send is timed into per-call and device-wide statistics, and success is
 * reported only once all required steps are done.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using ClearModeProtocols;
using Commands;
using Display600UProtocols;
using Execution;
using Ptl.Device;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Command;
using Ptl.Device.Communication.Protocol.Unicast;
using Ptl.Device.Log;
using Ptl.Device.Properties;
using StateAcks;

namespace Display600UOperations
{
	[Serializable]
	internal class Display600UOperation : PtlCommand
	{
		private readonly Display600UProtocol request;
		private readonly bool collectEnabled;
		/// <summary>
		/// displayed and collected are set only by Execute and never reset, so one instance runs
		/// its sequence once; clearPending goes back to false after a clear is sent.
		/// </summary>
		private bool displayed;
		private bool collected;
		private bool clearPending;

		public Display600UProtocol GetAppearance()
		{
			return this.request;
		}

		public bool IsCollectEnabled()
		{
			return this.collectEnabled;
		}

		/// <summary>
		/// True while the display has been sent or a clear is still owed; once displayed is set
		/// this stays true.
		/// </summary>
		internal bool HasPendingWork()
		{
			return this.displayed || this.clearPending;
		}

		private Display600UOperation()
		{
		}

		public Display600UOperation(Display600UProtocol request, bool collectEnabled)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}
			this.request = request;
			this.collectEnabled = collectEnabled;
		}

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

			Ptl600U ptl600U = (Ptl600U)device;
			string logSource = client.Name + "; " + device.Address.ToString();
			CommunicationStatistics communicationStatistics = new CommunicationStatistics();
			DateTime startTime = DateTime.Now;
			DateTime endTime = DateTime.Now;
			Stopwatch stopwatch = Stopwatch.StartNew();
			try
			{
				// The display request is sent only on the first call; if the send throws,
				// displayed stays false and the next call retries it.
				if (!displayed)
				{
					startTime = DateTime.Now;
					stopwatch.Reset();
					stopwatch.Start();
					client.Execute(ptl600U.Address, request);
					endTime = DateTime.Now;
					stopwatch.Stop();
					TimeSpan elapsed = stopwatch.Elapsed;
					communicationStatistics.Add(true, elapsed);
					ptl600U.CommunicationStatistics.Add(true, elapsed);

					ptl600U.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client, GetAppearance(), startTime, endTime));

					displayed = true;
					ptl600U.CurrentAppearance.Text = request.Content.Text;
					ptl600U.CurrentAppearance.Title = request.Content.Title;
					ptl600U.CurrentAppearance.SubTitle = request.Content.SubTitle;
					ptl600U.CurrentAppearance.Description = request.Content.Description;
					ptl600U.CurrentAppearance.Picture = request.Content.Picture;
					ptl600U.CurrentAppearance.Background = request.Content.Background;
					ptl600U.CurrentAppearance.Light = request.LightMode.Clone();
					ptl600U.CurrentAppearance.Sound = request.SoundMode;
					ptl600U.RaiseAppearanceChanged();

					string message = string.Format(CultureInfo.CurrentCulture, Resources.Display600USuccessfulResultFormat, new object[]
					{
						request.Content.RowIndex,
						request.Content.Text,
						request.Content.Title,
						request.Content.SubTitle,
						request.Content.Description,
						request.Content.Picture,
						request.Content.Background,
						request.LightMode.Color,
						request.LightMode.Period,
						request.LightMode.Ratio,
						request.SoundMode
					});
					Logger.Instance.Write(logSource, message, LogLevel.Information);
				}
				else if (IsCollectEnabled() && !collected)
				{
					startTime = DateTime.Now;
					stopwatch.Reset();
					stopwatch.Start();

					StateAckProtocol stateAckProtocol = new StateAckProtocol();
					collected = client.Execute<bool>(ptl600U.Address, stateAckProtocol);

					endTime = DateTime.Now;
					stopwatch.Stop();
					TimeSpan elapsed = stopwatch.Elapsed;
					communicationStatistics.Add(true, elapsed);
					ptl600U.CommunicationStatistics.Add(true, elapsed);
					ptl600U.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client, stateAckProtocol, startTime, endTime));
					// On acknowledgement the clear is queued and sent in this same call by the
					// block below.
					if (collected)
					{
						clearPending = true;
						ptl600U.RaisePressedEvent();

						string message = Resources.Collect600USuccessfulResult;
						Logger.Instance.Write(logSource, message, LogLevel.Information);
					}
				}

				// Runs in the same call as the acknowledgement, or on a later call if an earlier
				// clear threw before clearPending was reset.
				if (clearPending)
				{
					startTime = DateTime.Now;
					stopwatch.Reset();
					stopwatch.Start();

					ClearModeProtocol clearModeProtocol = new ClearModeProtocol();
					clearModeProtocol.Mode = Clear600UMode.Button;
					client.Execute(ptl600U.Address, clearModeProtocol);

					endTime = DateTime.Now;
					stopwatch.Stop();
					TimeSpan elapsed = stopwatch.Elapsed;
					communicationStatistics.Add(true, elapsed);
					ptl600U.CommunicationStatistics.Add(true, elapsed);

					ptl600U.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client, clearModeProtocol, startTime, endTime));

					clearPending = false;

					string message = string.Format(CultureInfo.CurrentCulture, Resources.Clear600USuccessfulResultFormat, new object[]
					{
						clearModeProtocol.Mode
					});
					Logger.Instance.Write(logSource, message, LogLevel.Information);
				}

				if (displayed)
				{
					// Success needs the display done and, when collecting, both the
					// acknowledgement and the clear finished. For example, a call where the ack
					// arrives and the clear goes through returns success, while a call whose ack
					// poll returns false does not.
					if (!IsCollectEnabled() || (collected && !clearPending))
					{
						result.SetSuccess(true);
					}
				}

				// InError is cleared after any call that finishes without an exception, even one
				// that does not report success.
				device.InError = false;
			}
			catch (Exception ex)
			{
				endTime = DateTime.Now;
				stopwatch.Stop();

				// Connection failures are left out of the statistics and raise no error event, but
				// are still returned in result.Error.
				if (!(ex is CommunicationClientConnectException))
				{
					TimeSpan elapsed = stopwatch.Elapsed;
					communicationStatistics.Add(false, elapsed);
					ptl600U.CommunicationStatistics.Add(false, elapsed);
					ptl600U.RaiseError(new PtlDeviceErrorEventArgs(client, ex));
				}

				result.Error = ex;
			}
			result.SetStatistics(communicationStatistics);
			return result;
		}
	}
}
