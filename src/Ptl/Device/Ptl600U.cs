/*
 * Models a 600U pick-to-light device that queues display and clear commands and sends them one at
 * a time through a communication client. Every Display overload ends in one virtual method, which
 * queues a button clear followed by a display operation on the deferred command list under the
 * sync root. ProcessCommands runs the base processing first and runs the head deferred command
 * only when that produced no traffic. A successful clear updates the cached appearance, raises
 * events and goes straight on to the next command. Refresh rebuilds a display from that cache and
 * puts it at the head of the queue.
 */
using System;
using System.Text;
using Clear600UCommands;
using ClearModeProtocols;
using Commands;
using Display600UOperations;
using Display600UProtocols;
using EventDispatch;
using Execution;

namespace Ptl.Device
{
	[Serializable]
	public class Ptl600U : PtlDevice
	{
		/// <summary>
		/// Static, so one encoding is shared by every instance; the getter resolves it lazily on
		/// first read.
		/// </summary>
		private static Encoding _surfaceTextEncoding;
		/// <summary>
		/// These limits are static and shared by all instances, and their setters store any value
		/// unchanged.
		/// </summary>
		private static int _maxTextLength = 20;
		private static int _maxTitleLength = 36;
		private static int _maxSubTitleLength = 36;
		private static int _maxDescriptionLength = 60;
		private static int _maxDescriptionLineCount = 3;
		private Ptl600UType _minorType;
		/// <summary>
		/// Cache of what the device is showing: ProcessCommands resets parts of it after successful
		/// clears, and Refresh replays it.
		/// </summary>
		private readonly Ptl600UAppearance _currentAppearance = new Ptl600UAppearance();

		/// <summary>
		/// NonSerialized on the backing field keeps subscribers out of the serialized device.
		/// </summary>
		[field: NonSerialized]
		public event EventHandler Pressed;

		/// <summary>
		/// Private, so subscription goes only through the internal add and remove methods; it is
		/// raised only after a successful All clear.
		/// </summary>
		[field: NonSerialized]
		private event EventHandler ClearAll;

		public static Encoding SurfaceTextEncoding
		{
			get
			{
				if (_surfaceTextEncoding == null)
				{
					// Falls back to UTF-8 only when GetEncoding throws ArgumentException for code
					// page 936.
					try
					{
						_surfaceTextEncoding = Encoding.GetEncoding(936);
					}
					catch (ArgumentException)
					{
						_surfaceTextEncoding = Encoding.UTF8;
					}
				}
				return _surfaceTextEncoding;
			}
			set
			{
				// A null value is rejected, so after an explicit set the lazy default is never
				// chosen again.
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				_surfaceTextEncoding = value;
			}
		}

		public static int MaxTextLength
		{
			get
			{
				return _maxTextLength;
			}
			set
			{
				_maxTextLength = value;
			}
		}

		public static int MaxTitleLength
		{
			get
			{
				return _maxTitleLength;
			}
			set
			{
				_maxTitleLength = value;
			}
		}

		public static int MaxSubTitleLength
		{
			get
			{
				return _maxSubTitleLength;
			}
			set
			{
				_maxSubTitleLength = value;
			}
		}

		public static int MaxDescriptionLength
		{
			get
			{
				return _maxDescriptionLength;
			}
			set
			{
				_maxDescriptionLength = value;
			}
		}

		public static int MaxDescriptionLineCount
		{
			get
			{
				return _maxDescriptionLineCount;
			}
			set
			{
				_maxDescriptionLineCount = value;
			}
		}

		public Ptl600UType MinorType
		{
			get
			{
				return _minorType;
			}
			set
			{
				_minorType = value;
			}
		}

		public Ptl600UAppearance CurrentAppearance
		{
			get
			{
				return _currentAppearance;
			}
		}

		public Ptl600U()
		{
			base.MajorType = PtlDeviceType.Ptl600U;
		}

		public Ptl600U(byte address)
			: this()
		{
			base.Address = address;
		}

		/// <summary>
		/// Chains through this(address) and then this(), so every constructor sets MajorType.
		/// </summary>
		public Ptl600U(byte address, Ptl600UType minorType)
			: this(address)
		{
			MinorType = minorType;
		}

		protected virtual void OnPressed(EventArgs e)
		{
			// Copying the delegate to a local keeps the null check and the raise on the same
			// handler list; the EventDispatcher singleton does the actual invocation.
			EventHandler obj = this.Pressed;
			if (obj != null)
			{
				EventDispatcher.Instance().RaiseEvent(obj, this, e);
			}
		}

		internal void RaisePressedEvent()
		{
			this.OnPressed(EventArgs.Empty);
		}

		internal void AddClearAllListener(EventHandler value)
		{
			ClearAll += value;
		}

		internal void RemoveClearAllListener(EventHandler value)
		{
			ClearAll -= value;
		}

		protected virtual void OnClearAll(EventArgs e)
		{
			EventHandler clearAll = this.ClearAll;
			if (clearAll != null)
			{
				EventDispatcher.Instance().RaiseEvent(clearAll, this, e);
			}
		}

		/// <summary>
		/// The LightColor overloads wrap the colour in a new LightMode. Defaults are collect false,
		/// row 0 and silent.
		/// </summary>
		public void Display(string text, Communication.Command.LightColor lightColor)
		{
			Display(text, lightColor, false);
		}

		public void Display(string text, Communication.Command.LightColor lightColor, bool enableCollect)
		{
			Communication.Command.LightMode lightMode = new Communication.Command.LightMode();
			lightMode.Color = lightColor;
			Display(text, lightMode, enableCollect);
		}

		public void Display(string text, Communication.Command.LightMode lightMode)
		{
			Display(text, lightMode, false);
		}

		public void Display(string text, Communication.Command.LightMode lightMode, bool enableCollect)
		{
			Display(0, text, lightMode, Communication.Command.SoundMode.Silent, enableCollect);
		}

		public void Display(byte rowIndex, string text, Communication.Command.LightMode lightMode, Communication.Command.SoundMode sound, bool enableCollect)
		{
			Communication.Command.Display600UContent display600UContent = new Communication.Command.Display600UContent();
			display600UContent.RowIndex = rowIndex;
			// Null text is sent as an empty string.
			display600UContent.Text = text ?? string.Empty;
			Display(display600UContent, lightMode, sound, enableCollect);
		}

		public void Display(Communication.Command.Display600UContent content, Communication.Command.LightColor lightColor)
		{
			Display(content, lightColor, false);
		}

		public void Display(Communication.Command.Display600UContent content, Communication.Command.LightColor lightColor, bool enableCollect)
		{
			Communication.Command.LightMode lightMode = new Communication.Command.LightMode();
			lightMode.Color = lightColor;
			Display(content, lightMode, Communication.Command.SoundMode.Silent, enableCollect);
		}

		public void Display(Communication.Command.Display600UContent content, Communication.Command.LightMode lightMode)
		{
			Display(content, lightMode, false);
		}

		public void Display(Communication.Command.Display600UContent content, Communication.Command.LightMode lightMode, bool enableCollect)
		{
			Display(content, lightMode, Communication.Command.SoundMode.Silent, enableCollect);
		}

		/// <summary>
		/// Both commands are added inside one lock, so they sit next to each other in the queue as
		/// clear then display. Null content or light mode is replaced by defaults, which lets
		/// callers pass null safely.
		/// </summary>
		public virtual void Display(Communication.Command.Display600UContent content, Communication.Command.LightMode lightMode, Communication.Command.SoundMode sound, bool enableCollect)
		{
			ClearModeProtocol clearProtocol = new ClearModeProtocol();
			clearProtocol.Mode = Communication.Command.Clear600UMode.Button;
			Clear600UCommand clearCommand = new Clear600UCommand(clearProtocol);
			Display600UProtocol displayProtocol = new Display600UProtocol();
			displayProtocol.DeviceType = _minorType;
			displayProtocol.Content = content ?? new Communication.Command.Display600UContent();
			displayProtocol.LightMode = lightMode ?? Communication.Command.LightMode.Default;
			displayProtocol.SoundMode = sound;
			Display600UOperation displayCommand = new Display600UOperation(displayProtocol, enableCollect);
			RemoveHeartbeat();
			lock (GetSyncRoot())
			{
				GetDeferredCommands().Add(clearCommand);
				GetDeferredCommands().Add(displayCommand);
			}
		}

		/// <summary>
		/// Queues three commands after the base: the button clear and the blank, light-off display
		/// from Display, then another button clear.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			Display(string.Empty, Communication.Command.LightColor.Off);
			Clear(Communication.Command.Clear600UMode.Button);
		}

		public virtual void Clear(Communication.Command.Clear600UMode mode)
		{
			ClearModeProtocol clearProtocol = new ClearModeProtocol();
			clearProtocol.Mode = mode;
			Clear600UCommand clearCommand = new Clear600UCommand(clearProtocol);
			RemoveHeartbeat();
			lock (GetSyncRoot())
			{
				GetDeferredCommands().Add(clearCommand);
			}
		}

		/// <summary>
		/// Holding the statistics lock keeps this from interleaving with ProcessCommands, which
		/// takes the same lock.
		/// </summary>
		public override void Refresh()
		{
			base.Refresh();
			lock (GetStatisticsLock())
			{
				Display600UProtocol displayProtocol = new Display600UProtocol();
				displayProtocol.DeviceType = _minorType;
				displayProtocol.Content.Text = CurrentAppearance.Text;
				displayProtocol.Content.Title = CurrentAppearance.Title;
				displayProtocol.Content.SubTitle = CurrentAppearance.SubTitle;
				displayProtocol.Content.Description = CurrentAppearance.Description;
				displayProtocol.Content.Picture = CurrentAppearance.Picture;
				displayProtocol.Content.Background = CurrentAppearance.Background.GetValueOrDefault();
				// Cloned, so later changes to the cached light do not alter the queued command.
				displayProtocol.LightMode = CurrentAppearance.Light.Clone();
				displayProtocol.SoundMode = CurrentAppearance.Sound;
				Display600UOperation right = new Display600UOperation(displayProtocol, false);
				lock (GetSyncRoot())
				{
					// A pending display at the head is replaced and its collect flag kept. For
					// example, [Display(collect, pending), Clear] becomes [Refresh(collect),
					// Clear]. With a clear at the head, [Clear, Display] becomes [Refresh, Clear,
					// Display].
					if (GetDeferredCommands().Count > 0)
					{
						Display600UOperation value = GetDeferredCommands()[0] as Display600UOperation;
						if (value != null && value.HasPendingWork())
						{
							GetDeferredCommands().RemoveAt(0);
							right = new Display600UOperation(displayProtocol, value.IsCollectEnabled());
						}
					}
				}
				RemoveHeartbeat();
				lock (GetSyncRoot())
				{
					GetDeferredCommands().Insert(0, right);
				}
			}
		}

		internal override CommunicationStatistics ProcessCommands(Communication.ICommunicationClient communicationClient)
		{
			if (communicationClient == null)
			{
				throw new ArgumentNullException("communicationClient");
			}
			CommunicationStatistics communicationStatistics = null;
			lock (GetStatisticsLock())
			{
				CommunicationStatistics baseStatistics = base.ProcessCommands(communicationClient);
				if (baseStatistics != null)
				{
					if (communicationStatistics == null)
					{
						communicationStatistics = new CommunicationStatistics();
					}
					communicationStatistics.Merge(baseStatistics);
				}
				PtlCommand command = null;
				lock (GetSyncRoot())
				{
					// Deferred commands wait whenever base processing produced traffic, meaning
					// statistics that are non-null with a nonzero TotalCount.
					if (communicationStatistics == null || communicationStatistics.TotalCount == 0L)
					{
						if (GetDeferredCommands().Count > 0)
						{
							// The head is only peeked. It is removed at success, so a failed
							// command stays first and is retried on the next call.
							command = GetDeferredCommands()[0];
						}
					}
				}
				if (command != null)
				{
					if (communicationStatistics == null)
					{
						communicationStatistics = new CommunicationStatistics();
					}
					ExecutionResult executionResult = command.Execute(this, communicationClient);
					// Statistics are merged whether or not the command succeeded.
					communicationStatistics.Merge(executionResult.GetStatistics());
					if (executionResult.GetSuccess())
					{
						lock (GetSyncRoot())
						{
							GetDeferredCommands().Remove(command);
						}
						Clear600UCommand clearCommand = command as Clear600UCommand;
						if (clearCommand != null)
						{
							bool appearanceChanged = false;
							bool clearedAll = false;
							Communication.Command.Clear600UMode mode = ((ClearModeProtocol)clearCommand.Protocol).Mode;
							// Button mode, which Display queues, matches no case. It leaves the
							// cache untouched and raises no event.
							switch (mode)
							{
							case Communication.Command.Clear600UMode.All:
								_currentAppearance.Text = string.Empty;
								_currentAppearance.Title = string.Empty;
								_currentAppearance.SubTitle = string.Empty;
								_currentAppearance.Description = string.Empty;
								_currentAppearance.Picture = Communication.Command.SurfacePicture.None;
								_currentAppearance.Background = null;
								_currentAppearance.Light = Communication.Command.LightMode.Default;
								_currentAppearance.Sound = Communication.Command.SoundMode.Silent;
								appearanceChanged = true;
								clearedAll = true;
								break;
							case Communication.Command.Clear600UMode.FirstRow:
							case Communication.Command.Clear600UMode.SecondRow:
								// Either row mode clears only Text. Title, subtitle, description,
								// picture, background, light and sound are kept.
								_currentAppearance.Text = string.Empty;
								appearanceChanged = true;
								break;
							case Communication.Command.Clear600UMode.Sound:
								_currentAppearance.Sound = Communication.Command.SoundMode.Silent;
								appearanceChanged = true;
								break;
							}
							if (appearanceChanged)
							{
								OnAppearanceChanged(EventArgs.Empty);
							}
							// ClearAll follows AppearanceChanged, so listeners to it see the
							// already reset cache.
							if (clearedAll)
							{
								OnClearAll(EventArgs.Empty);
							}
						}
						// Recursing after a successful clear sends the next queued command in the
						// same call. For example, Display's clear and display pair can both go out
						// at once if the recursive base pass produces no traffic. The lock
						// statement's monitor is reentrant, so re-taking the statistics lock on
						// the same thread does not block.
						if (clearCommand != null)
						{
							CommunicationStatistics nextStatistics = ProcessCommands(communicationClient);
							communicationStatistics.Merge(nextStatistics);
						}
					}
				}
			}
			// Null when neither the base pass nor a deferred command produced statistics.
			return communicationStatistics;
		}
	}
}
