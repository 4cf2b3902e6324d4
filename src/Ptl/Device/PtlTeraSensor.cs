/*
 * Models a tera sensor device that queues light-display, clear and read commands and sends at most
 * one of its own deferred commands per ProcessCommands call. The Display and Clear overloads
 * record the wanted picture in intendedLightModes and append commands to the deferred queue under
 * the sync root. ProcessCommands folds every pending display or clear command into one display
 * command built from intendedLightModes and executes it. On success it copies the sent modes into
 * CurrentAppearance and raises AppearanceChanged. The per-word overloads address groups of
 * adjacent lights whose size is the numeric value of MinorType, shifted by Offset, and
 * EnableCollect keeps a read operation queued.
 */
namespace Ptl.Device {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Ptl.Device.Communication;
    using Ptl.Device.Communication.Command;
    using ClearTeraCommands;
    using Commands;
    using EventDispatch;
    using Execution;
    using TeraSensorOperations;
    using LightModeBuilding;
    using LogLightModesAlt;
    using FixedSequenceCommands;

    /// <summary>
    /// Defines a PTL tera sensor device.
    /// </summary>
    [Serializable]
    public class PtlTeraSensor : PtlDevice {

        /// <summary>
        /// Backing field of Offset: the number of lights skipped before the first word. The
        /// MinorType and Offset setters both use it to size statusValues.
        /// </summary>
        private int output = 0;

        /// <summary>
        /// Gets or sets the maximum number of lights on the PTL tera sensor device.
        /// </summary>
        /// <value>The maximum number of lights. Default is <c>100</c>.</value>
        public static int MaxLightsCount { get; set; } = 100;

        /// <summary>
        /// Nothing in this class assigns it; GetCollectResult returns it as is, and it starts as an
        /// empty string.
        /// </summary>
        internal string collectResult = string.Empty;

        /// <summary>
        /// Its numeric value is used as a word length: the number of adjacent lights one per-word
        /// Display or Clear call covers, and the divisor that sizes statusValues.
        /// </summary>
        private PtlTeraSensorType minorType = PtlTeraSensorType.T1;
        private bool enableCollect = false;
        /// <summary>
        /// Takes the value MaxLightsCount has at construction; later changes to MaxLightsCount
        /// don't alter it.
        /// </summary>
        private int lightsCount = MaxLightsCount;
        /// <summary>
        /// Filled with MaxLightsCount defaults in the constructor and never resized. It holds the
        /// full picture the device should show, which ProcessCommands turns into the display
        /// command it sends.
        /// </summary>
        private readonly Collection<LightMode> intendedLightModes = new Collection<LightMode>();
        /// <summary>
        /// Updated only after a display command executes successfully, so it reflects what the
        /// device last accepted rather than what was requested.
        /// </summary>
        private readonly PtlTeraSensorAppearance currentAppearance = new PtlTeraSensorAppearance();

        /// <summary>
        /// Starts with one zero per light, and the MinorType and Offset setters rebuild it with one
        /// zero per word. Nothing in this class writes nonzero values.
        /// </summary>
        internal Collection<int> statusValues = new Collection<int>();

        /// <summary>
        /// Initializes a new instance of the <see cref="PtlTeraSensor"/> class.
        /// </summary>
        public PtlTeraSensor() {
            this.MajorType = PtlDeviceType.PtlTeraSensor;
            // Both lists are sized from MaxLightsCount at this moment. DisplayHelper and
            // ProcessCommands index intendedLightModes by light position, so it must cover every
            // light.
            for (var i = 0; i < MaxLightsCount; i++) {
                this.intendedLightModes.Add(LightMode.Default);
            }
            for (var i = 0; i < MaxLightsCount; i++) {
                this.statusValues.Add(0);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PtlTeraSensor"/> class.
        /// </summary>
        /// <param name="address">
        ///   The address.
        /// </param>
        public PtlTeraSensor(byte address)
            : this() {
            this.Address = address;
        }

        /// <summary>
        /// Gets or sets the minor type of the device.
        /// </summary>
        /// <value>Type of the minor.</value>
        public PtlTeraSensorType MinorType {
            get {
                return this.minorType;
            }

            set {
                this.minorType = value;
                // Example: with MaxLightsCount 100, Offset 4 and a minor type whose numeric value
                // is 3, the list is rebuilt with (100 - 4) / 3 = 32 zeros. Integer division drops
                // a trailing partial word, and any earlier status values are lost.
                int tmp = (int)this.minorType;
                this.statusValues.Clear();
                for (int i = 0; i < (MaxLightsCount - output) / tmp; i++) {
                    this.statusValues.Add(0);
                }
            }
        }

        public int Offset {
            get { return output; }
            set {
                output = value;
                // Same rebuild as in MinorType, so setting either one, in any order, ends with a
                // count computed from both current values.
                int tmp = (int)this.minorType;
                this.statusValues.Clear();
                for (int i = 0; i < (MaxLightsCount - output) / tmp; i++) {
                    this.statusValues.Add(0);
                }
            }
        }

        /// <summary>
        /// Gets or sets the lights count.
        /// </summary>
        /// <value>The lights count.</value>
        public int LightsCount {
            get {
                return this.lightsCount;
            }

            set {
                // Clamped to 0..MaxLightsCount rather than rejected; for example, 150 becomes 100
                // with the default maximum. The value is passed to SetLightCount on each outgoing
                // protocol, while intendedLightModes stays MaxLightsCount long.
                if (value < 0) {
                    value = 0;
                }

                if (value > MaxLightsCount) {
                    value = MaxLightsCount;
                }

                this.lightsCount = value;
            }
        }

        /// <summary>
        /// Gets a collection of intended light modes.
        /// </summary>
        /// <value>The intended light modes.</value>
        protected Collection<LightMode> IntendedLightModes {
            get {
                return this.intendedLightModes;
            }
        }

        /// <summary>
        /// Gets the current appearance.
        /// </summary>
        /// <value>The current appearance.</value>
        public PtlTeraSensorAppearance CurrentAppearance {
            get {
                return this.currentAppearance;
            }
        }

        /// <summary>
        /// <see langword="true"/> to collect received symbols,
        /// otherwise <see langword="false"/>.
        /// </summary>
        public bool EnableCollect {
            get { return enableCollect; }
            set { enableCollect = value; }
        }

        public List<int> GetCurrentStatus() {
            // Returns a fresh list, so callers can keep or change it without touching
            // statusValues; it holds the values as of the call.
            List<int> ret = new List<int>();
            foreach (var item in statusValues) {
                ret.Add(item);
            }
            return ret;
        }

        public string GetCollectResult() {
            return collectResult;
        }

        /// <summary>
        /// Occurs when a PTL sensor status is changed.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<PtlTeraSensorStatusEventArgs> StatusChanged;

        /// <summary>
        /// Called when the PTL sensor status is changed.
        /// </summary>
        /// <param name="e">
        ///   The e.
        /// </param>
        protected virtual void OnStatusChanged(PtlTeraSensorStatusEventArgs e) {
            // Copying the delegate to a local first means an unsubscribe between the null check
            // and the raise cannot null the handler being passed on. The event is raised through
            // the EventDispatcher singleton rather than invoked directly.
            EventHandler<PtlTeraSensorStatusEventArgs> onStatusChanged = this.StatusChanged;
            if (onStatusChanged != null) {
                EventDispatcher.Instance().RaiseGenericEvent<PtlTeraSensorStatusEventArgs>(onStatusChanged, this, e);
            }
        }

        /// <summary>
        /// Internal entry point that lets other code raise StatusChanged while subclasses can still
        /// override OnStatusChanged.
        /// </summary>
        internal void RaiseStatusChanged(PtlTeraSensorStatusEventArgs e) {
            this.OnStatusChanged(e);
        }

        /// <summary>
        /// Displays.
        /// </summary>
        /// <param name="lightIndex">
        ///   The light index.
        /// </param>
        /// <param name="lightColor">
        ///   The light color.
        /// </param>
        public void Display(byte lightIndex, LightColor lightColor) {
            // This is only a coarse bound on the word index; DisplayHelper applies the tighter
            // word-and-offset bound.
            if (lightIndex >= MaxLightsCount) {
                throw new ArgumentOutOfRangeException(nameof(lightIndex));
            }

            LightMode lightMode = new LightMode();
            lightMode.Color = lightColor;

            this.Display(lightIndex, lightMode);
        }

        /// <summary>
        /// Displays.
        /// </summary>
        /// <param name="lightIndex">
        ///   The light index.
        /// </param>
        /// <param name="lightMode">
        ///   The light mode.
        /// </param>
        public void Display(byte lightIndex, LightMode lightMode) {
            if (lightIndex >= MaxLightsCount) {
                throw new ArgumentOutOfRangeException($"{ nameof(lightIndex) }");
            }

            if (lightMode == null) {
                lightMode = LightMode.Default;
            }

            List<LightMode> lightModes = new List<LightMode>();
            lock (this.GetSyncRoot()) {
                // Pending commands are discarded before the new picture is queued, including any
                // queued read operation. intendedLightModes already holds the combined state, so
                // earlier display requests are kept in the new command.
                this.GetDeferredCommands().Clear();
                var wordLength = (int)this.minorType;
                // DisplayHelper ends in Display(IList<LightMode>), which takes the lock again; a
                // C# lock is re-entrant for the owning thread, so this does not block.
                DisplayHelper(wordLength, lightIndex, lightModes, lightMode);
            }
        }

        private void DisplayHelper(int wordLength, int lightIndex, List<LightMode> lightModes, LightMode lightMode) {
            // index is one past the word's last light before Offset is added. Example: with word
            // length 2, Offset 0 and MaxLightsCount 100, light index 49 gives 100 and is accepted,
            // while index 50 gives 102 and is dropped.
            var index = (lightIndex + 1) * wordLength;
            // Words that, with Offset, extend past MaxLightsCount are silently ignored, with nothing
            // queued.
            if (index + Offset > MaxLightsCount) {
                return;
            }

            // Starts from copies of the current intended picture so every other light keeps its
            // requested mode when the full list is sent.
            for (int i = 0; i < this.intendedLightModes.Count; i++) {
                lightModes.Add(this.intendedLightModes[i].Clone());
            }

            for (int i = 0; i < wordLength; i++) {
                // Fills positions index+Offset-1 down to index+Offset-wordLength. Example: word
                // length 3, light index 2 and Offset 1 give index 9, so positions 9, 8 and 7 are
                // set. The same lightMode instance is placed in every slot.
                lightModes[index + Offset - (i + 1)] = lightMode;
            }
            {
                this.Display(lightModes);
            }
        }

        /// <summary>
        /// Displays.
        /// </summary>
        /// <param name="lightColors">
        ///   The light colors.
        /// </param>
        public void Display(IList<LightColor> lightColors) { 
            // null is treated as an empty list, which queues a display with no modes and resets
            // the whole intended picture to Default.
            if (lightColors == null) {
                lightColors = new List<LightColor>();
            }

            if (lightColors.Count > MaxLightsCount) {
                throw new ArgumentOutOfRangeException(nameof(lightColors.Count));
            }

            List<LightMode> lightModes = new List<LightMode>();
            // Each color becomes a new LightMode with only Color set; its other properties keep
            // LightMode's defaults.
            foreach (LightColor color in lightColors) {
                LightMode old = new LightMode();
                old.Color = color;
                lightModes.Add(old);
            }
            this.Display(lightModes);
        }

        /// <summary>
        /// Displays.
        /// </summary>
        /// <param name="lightModes">
        ///   The light modes.
        /// </param>
        public void Display(IList<LightMode> lightModes) {
            if (lightModes == null) {
                lightModes = new List<LightMode>();
            }

            if (lightModes.Count > MaxLightsCount) {
                throw new ArgumentOutOfRangeException(nameof(lightModes.Count));
            }

            // Sized by LightsCount, not by lightModes.Count, so the given list may be shorter.
            LightModesProtocol command = new LightModesProtocol();
            command.SetLightCount(this.LightsCount);
            foreach (LightMode mode in lightModes) {
                // White is changed to Off on the caller's own LightMode object, so the change is
                // also seen by the caller and by intendedLightModes below.
                if (mode != null && mode.Color == LightColor.White) {
                    mode.Color = LightColor.Off;
                }
                command.GetLightModes().Add(mode ?? LightMode.Default);
            }

            LogLightModesAltCommand one = new LogLightModesAltCommand(command);
            // The command is appended and intendedLightModes replaced in the same locked block, so
            // ProcessCommands never sees the command without the matching picture.
            this.RemoveHeartbeat();
            lock (this.GetSyncRoot()) {
                this.GetDeferredCommands().Add(one);
                // Every light past lightModes.Count goes back to Default, so this overload always
                // sets the whole picture. The clones keep later changes by the caller out of the
                // stored state.
                for (int i = 0; i < this.intendedLightModes.Count; i++) {
                    this.intendedLightModes[i] = LightMode.Default;
                }
                for (int i = 0; i < lightModes.Count; i++) {
                    this.intendedLightModes[i] = lightModes[i] == null ? LightMode.Default : lightModes[i].Clone();
                }
            }
        }
        /// <summary>
        /// Turns one word back to LightMode.Default by the same path as Display(byte, LightMode),
        /// including the silent drop for words past the end.
        /// </summary>
        public void Clear(byte lightIndex) {
            if (lightIndex >= MaxLightsCount) {
                throw new ArgumentOutOfRangeException(nameof(lightIndex));
            }

            List<LightMode> lightModes = new List<LightMode>();
            lock (this.GetSyncRoot()) {
                this.GetDeferredCommands().Clear();
                var wordLength = (int)this.MinorType;
                DisplayHelper(wordLength, lightIndex, lightModes, LightMode.Default);
            }
        }
        /// <summary>
        /// Clears this instance.
        /// </summary>
        public virtual void Clear() {
            // Queues a clear-all command and resets intendedLightModes. When ProcessCommands
            // reaches it, it is folded into a display command built from that all-default picture.
            ClearTeraLogged command = new ClearTeraLogged(new FixedSequenceCommand());

            this.RemoveHeartbeat();
            lock (this.GetSyncRoot()) {
                this.GetDeferredCommands().Add(command);
                for (int i = 0; i < this.intendedLightModes.Count; i++) {
                    this.intendedLightModes[i] = LightMode.Default;
                }
            }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Initialize() {
            // The queue is emptied first, so after this method the clear command is the only
            // deferred command.
            this.ClearCommandQueue();
            this.ResetCommunicationStatistics();
            this.IsLocked = null;
            this.InError = null;
            this.Clear();
        }

        /// <summary>
        /// Refreshes this instance.
        /// </summary>
        public override void Refresh() {
            // Queues a display of CurrentAppearance, taking the statistics lock before the sync
            // root, the same order as ProcessCommands. Because ProcessCommands rebuilds any
            // display command from intendedLightModes, the modes finally sent are the intended
            // ones.
            base.Refresh();

            lock (this.GetStatisticsLock()) {
                LightModesProtocol command = new LightModesProtocol();
                command.SetLightCount(this.LightsCount);
                foreach (LightMode mode in this.CurrentAppearance.LightModes) {
                    command.GetLightModes().Add(mode.Clone());
                }

                LogLightModesAltCommand one = new LogLightModesAltCommand(command);
                this.RemoveHeartbeat();
                lock (this.GetSyncRoot()) {
                    this.GetDeferredCommands().Add(one);
                }
            }
        }

        /// <summary>
        /// Synchronizes the PTL sensor.
        /// </summary>
        /// <param name="communicationClient">
        ///   The communication client.
        /// </param>
        /// <returns>
        ///   Returns a <see cref="Ptl.Device.CommunicationStatistics"/> object.
        /// </returns>
        internal override CommunicationStatistics ProcessCommands(ICommunicationClient communicationClient) {
            if (communicationClient == null) {
                throw new ArgumentNullException(nameof(communicationClient));
            }
            CommunicationStatistics statistics = null;

            lock (this.GetStatisticsLock()) {
                // Base processing runs first, and its statistics decide whether this call may also
                // send one of this device's commands.
                CommunicationStatistics result = base.ProcessCommands(communicationClient);
                if (result != null) {
                    if (statistics == null) {
                        statistics = new CommunicationStatistics();
                    }
                    statistics.Merge(result);
                }
                PtlCommand command = null;


                lock (this.GetSyncRoot()) {
                    // With collection on, one ReadTeraSensorOperation is kept queued. Once one
                    // executes and is removed, the next call appends another, so reads repeat
                    // while EnableCollect stays true.
                    if (this.EnableCollect) {
                        var hasReadOperation = false;
                        for (int i = this.GetDeferredCommands().Count - 1; i >= 0; i--) {
                            if (this.GetDeferredCommands()[i] is ReadTeraSensorOperation) {
                                hasReadOperation = true;
                                break;
                            }

                        }

                        if (!hasReadOperation) {
                            var cmd = new ReadTeraSensorOperation();
                            this.RemoveHeartbeat();
                            this.GetDeferredCommands().Add(cmd);
                        }

                    }
                    // The first deferred command is taken only when base processing produced no
                    // traffic (null statistics or a TotalCount of 0); otherwise this call sends
                    // nothing of its own.
                    if (statistics == null || statistics.TotalCount == 0) {
                        if (this.GetDeferredCommands().Count > 0) {
                            command = this.GetDeferredCommands()[0];
                        }
                    }
                    // Every queued display or clear command, wherever it sits, is replaced by one
                    // display command built from intendedLightModes, appended at the end and
                    // executed at once. Example: the queue [display, read, clear] becomes [read,
                    // merged].
                    if (command is LogLightModesAltCommand || command is ClearTeraLogged) {
                        LightModesProtocol tmp = new LightModesProtocol();
                        tmp.SetLightCount(this.LightsCount);
                        // tmp gets one Default per GetLightCount after SetLightCount(LightsCount);
                        // the later loop overwrites these with clones of the first that many
                        // intended modes.
                        for (int i = 0; i < tmp.GetLightCount(); i++) {
                            tmp.GetLightModes().Add(LightMode.Default);
                        }

                        Collection<PtlCommand> lightsCommandWaitingToRemove = new Collection<PtlCommand>();
                        for (int i = 0; i < this.GetDeferredCommands().Count; i++) {
                            var cmd = this.GetDeferredCommands()[i];
                            if (cmd is LogLightModesAltCommand || cmd is ClearTeraLogged) {
                                lightsCommandWaitingToRemove.Add(cmd);
                            }
                        }

                        for (int i = 0; i < tmp.GetLightModes().Count; i++) {
                            tmp.GetLightModes()[i] = intendedLightModes[i].Clone();
                        }

                        LogLightModesAltCommand one = new LogLightModesAltCommand(tmp);
                        foreach (var item in lightsCommandWaitingToRemove) {
                            this.GetDeferredCommands().Remove(item);
                        }
                        this.GetDeferredCommands().Add(one);
                        command = one;
                    }
                }

                // Execution happens outside the sync root, so Display and Clear can keep queuing
                // meanwhile; the statistics lock stays held throughout.
                if (command != null) {
                    if (statistics == null) {
                        statistics = new CommunicationStatistics();
                    }
                    ExecutionResult executeResult = command.Execute(this, communicationClient);
                    statistics.Merge(executeResult.GetStatistics());
                    // On failure the command stays queued and is tried again on a later call. On
                    // success it is removed by reference.
                    if (executeResult.GetSuccess()) {
                        lock (this.GetSyncRoot()) {
                            this.GetDeferredCommands().Remove(command);
                        }

                        LogLightModesAltCommand lightColorsDisplayCommand = command as LogLightModesAltCommand;
                        ClearTeraLogged clearAll = command as ClearTeraLogged;
                        if (lightColorsDisplayCommand != null) {
                            // Copies each sent mode into CurrentAppearance by position; the
                            // protocol holds as many modes as were added for LightsCount, so later
                            // appearance entries keep their values.
                            LightModesProtocol cmd = (LightModesProtocol)(object)lightColorsDisplayCommand.Protocol;
                            for (int i = 0; i < cmd.GetLightModes().Count; i++) {
                                this.CurrentAppearance.LightModes[i] = cmd.GetLightModes()[i].Clone();
                            }
                            this.OnAppearanceChanged(EventArgs.Empty);
                        } else if (clearAll != null) {
                            for (int i = 0; i < this.CurrentAppearance.LightModes.Count; i++) {
                                this.CurrentAppearance.LightModes[i] = LightMode.Default;
                            }
                            this.OnAppearanceChanged(EventArgs.Empty);
                        }
                    }
                }
            }
            // null when neither base processing nor this device produced anything to report.
            return statistics;
        }
    }

    /// <summary>
    /// Defines a PTL tera appearance.
    /// </summary>
    [Serializable]
    public class PtlTeraAppearance {
        private readonly Collection<LightMode> lightModes = new Collection<LightMode>();

        /// <summary>
        /// Initializes a new instance of the <see cref="PtlTeraAppearance"/> class.
        /// </summary>
        public PtlTeraAppearance() {
            // Sized by PtlTera.MaxLightsCount, a separate setting from
            // PtlTeraSensor.MaxLightsCount, read once at construction; each slot gets its own new
            // LightMode instance.
            for (int i = 0; i < PtlTera.MaxLightsCount; i++) {
                this.lightModes.Add(new LightMode());
            }
        }

        /// <summary>
        /// Gets a collection of light modes.
        /// </summary>
        /// <value>The light modes.</value>
        public Collection<LightMode> LightModes {
            get {
                return this.lightModes;
            }
        }
    }
}
