/*
 * Drives a Tera device whose lights carry a mode each, with no per-light count. Display and Clear
 * calls keep an intended mode per slot and queue logged command objects on the deferred list.
 * ProcessCommands runs base processing first and then, if base did nothing, executes only the head
 * of that list. Unlike the pick bar, queued commands are not merged, so each one is sent in its
 * turn. After a command succeeds, CurrentAppearance is updated and AppearanceChanged is raised.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Ptl.Device.Communication.Command;
using Commands;
using Execution;
using LogLightModes;
using ClearTeraCommands;
using FixedSequenceCommands;

namespace Ptl.Device
{
    [Serializable]
    public class PtlTera : PtlDevice
    {
        /// <summary>
        /// Fills one default intended mode per slot, sized by MaxLightsCount at construction.
        /// </summary>
        public PtlTera()
        {
            this.MajorType = PtlDeviceType.PtlTera;
            for (int i = 0; i < MaxLightsCount; i++)
                this.IntendedLightModes.Add(LightMode.Default);
        }

        public PtlTera(byte address) : this()
        {
            this.Address = address;
        }

        private PtlTeraType minorType;
        public PtlTeraType MinorType
        {
            get { return minorType; }
            set { minorType = value; }
        }

        private int offset = 0;
        public int Offset
        {
            get { return this.offset; }
            set { this.offset = value; }
        }

        /// <summary>
        /// Shared by every Tera. It bounds light indexes, list lengths and LightsCount, and it
        /// sizes the intended list.
        /// </summary>
        public static int MaxLightsCount { get; set; } = 100;

        private int lightsCount = PtlTera.MaxLightsCount;
        public int LightsCount
        {
            get { return this.lightsCount; }
            // Clamps into 0..MaxLightsCount: with the default of 100, setting 150 stores 100 and
            // setting -1 stores 0. Display pads its commands up to this many modes.
            set
            {
                if (value < 0)
                    value = 0;
                if (value > MaxLightsCount)
                    value = MaxLightsCount;

                this.lightsCount = value;
            }
        }

        /// <summary>
        /// Intended modes, updated as soon as a command is queued. The single-slot Display and
        /// Clear copy this list so the other slots are resent unchanged.
        /// </summary>
        private readonly Collection<LightMode> intendedLightModes = new Collection<LightMode>();
        protected Collection<LightMode> IntendedLightModes
        {
            get { return this.intendedLightModes; }
        }

        /// <summary>
        /// Modes last accepted by the device, changed only after a successful command in
        /// ProcessCommands.
        /// </summary>
        private readonly PtlTeraAppearance currentAppearance = new PtlTeraAppearance();
        public PtlTeraAppearance CurrentAppearance
        {
            get { return this.currentAppearance; }
        }

        /// <summary>
        /// Builds a mode with only Color set; its other properties keep the values of a new
        /// LightMode.
        /// </summary>
        public void Display(byte lightIndex, LightColor lightColor)
        {
            if (lightIndex >= MaxLightsCount)
                throw new ArgumentOutOfRangeException(Message.CommandLightIndexInvalid);

            LightMode lightMode = new LightMode();
            lightMode.Color = lightColor;
            this.Display(lightIndex, lightMode);
        }

        public void Display(byte lightIndex, LightMode lightMode)
        {
            if (lightIndex >= MaxLightsCount)
                throw new ArgumentOutOfRangeException(Message.CommandLightIndexInvalid);

            if (lightMode == null)
                lightMode = LightMode.Default;

            List<LightMode> lightModes = new List<LightMode>();

            // Under the lock, drops every pending command, copies the intended modes as clones,
            // swaps in the one slot and queues the full list. The list overload's nested lock on
            // the same object does not block, because C# locks are reentrant.
            lock (this.GetSyncRoot())
            {
                this.GetDeferredCommands().Clear();
                for (int i = 0; i < this.IntendedLightModes.Count; i++)
                    lightModes.Add(this.IntendedLightModes[i].Clone());

                lightModes[lightIndex] = lightMode;
                this.Display(lightModes);
            }
        }

        /// <summary>
        /// A null list counts as empty, which the list overload turns into an all-default padded
        /// command and an all-default intended state.
        /// </summary>
        public void Display(IList<LightColor> lightColors)
        {
            if(lightColors == null)
                lightColors = new List<LightColor>();

            if(lightColors.Count > MaxLightsCount)
                throw new ArgumentOutOfRangeException(Message.LightColorsCountTooLarge);

            List<LightMode> lightModes = new List<LightMode>();
            foreach(LightColor lightColor in lightColors)
            {
                LightMode lightMode = new LightMode();
                lightMode.Color = lightColor;
                lightModes.Add(lightMode);
            }

            this.Display(lightModes);
        }

        /// <summary>
        /// Core display path. Slots past the given list are reset to default in the intended state,
        /// and the command is padded with default modes up to LightsCount. With LightsCount 100 and
        /// 3 modes, 97 defaults are appended. A list longer than LightsCount is not shortened.
        /// </summary>
        public virtual void Display(IList<LightMode> lightModes)
        {
            if (lightModes == null)
                lightModes = new List<LightMode>();

            if(lightModes.Count > MaxLightsCount)
                throw new ArgumentOutOfRangeException(Message.LightModesCountTooLarge);

            LightModeCommands.LightModesCommand displayCommand = new LightModeCommands.LightModesCommand();
            displayCommand.LightsCount = this.LightsCount;
            foreach (LightMode lightMode in lightModes)
            {
                // White is not sent. It is rewritten to Off on the caller's own LightMode object,
                // so the caller's instance and the stored intended mode both end up Off.
                if(lightMode != null && lightMode.Color == LightColor.White)
                    lightMode.Color = LightColor.Off;
                displayCommand.LightModes.Add(lightMode ?? LightMode.Default);
            }
            while (displayCommand.LightModes.Count < this.LightsCount)
                displayCommand.LightModes.Add(LightMode.Default);

            LogLightModesCommand digest = new LogLightModesCommand(displayCommand);

            this.RemoveHeartbeat();

            lock (this.GetSyncRoot())
            {
                this.GetDeferredCommands().Add(digest);

                // Resetting every slot first means slots past the end of lightModes become
                // default, whereas the pick bar keeps them.
                for (int i = 0; i < this.IntendedLightModes.Count; i++)
                    this.IntendedLightModes[i] = LightMode.Default;

                for (int i = 0; i < lightModes.Count; i++)
                    this.IntendedLightModes[i] = (lightModes[i] ?? LightMode.Default).Clone();
            }
        }

        /// <summary>
        /// Index-checked counterpart of the single-slot Display. Under the lock it drops pending
        /// commands, then resends the intended state with this slot set to the default mode.
        /// </summary>
        public void Clear(byte lightIndex)
        {
            if (lightIndex >= MaxLightsCount)
                throw new ArgumentOutOfRangeException(Message.CommandLightIndexInvalid);

            List<LightMode> lightModes = new List<LightMode>();

            lock (this.GetSyncRoot())
            {
                this.GetDeferredCommands().Clear();
                for (int i = 0; i < this.IntendedLightModes.Count; i++)
                    lightModes.Add(this.IntendedLightModes[i].Clone());

                lightModes[lightIndex] = LightMode.Default;
                this.Display(lightModes);
            }
        }

        /// <summary>
        /// Queues a fixed-sequence clear and resets every intended mode. CurrentAppearance changes
        /// only when ProcessCommands sees the clear succeed.
        /// </summary>
        public virtual void Clear()
        {
            FixedSequenceCommand clearCommand = new FixedSequenceCommand();
            ClearTeraLogged digest = new ClearTeraLogged(clearCommand);

            this.RemoveHeartbeat();

            lock (this.GetSyncRoot())
            {
                this.GetDeferredCommands().Add(digest);

                for (int i = 0; i < this.IntendedLightModes.Count; i++)
                    this.IntendedLightModes[i] = LightMode.Default;
            }
        }

        /// <summary>
        /// Runs base initialization first, then queues a clear.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            this.Clear();
        }

        /// <summary>
        /// After base refresh, queues a command rebuilt from CurrentAppearance, the modes last
        /// accepted, without padding to LightsCount. The statistics lock is taken before the sync
        /// root, the same order ProcessCommands uses.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();

            lock (this.GetStatisticsLock())
            {
                LightModeCommands.LightModesCommand displayCommand = new LightModeCommands.LightModesCommand();
                displayCommand.LightsCount = this.lightsCount;
                foreach (LightMode lightMode in this.CurrentAppearance.LightModes)
                    displayCommand.LightModes.Add(lightMode.Clone());
                LogLightModesCommand digest = new LogLightModesCommand(displayCommand);

                this.RemoveHeartbeat();

                lock (this.GetSyncRoot())
                {
                    this.GetDeferredCommands().Add(digest);
                }
            }
        }

        /// <summary>
        /// At most one deferred command runs per call, and only when base processing returned null
        /// or a total count of 0. Returns null when base returned null and nothing ran.
        /// </summary>
        internal override CommunicationStatistics ProcessCommands(Communication.ICommunicationClient communicationClient)
        {
            if (communicationClient == null) throw new ArgumentNullException(Message.CommunicationClientNull);

            CommunicationStatistics result = null;

            lock (this.GetStatisticsLock())
            {
                //Base execution
                CommunicationStatistics statistic = base.ProcessCommands(communicationClient);
                if (statistic != null)
                {
                    if (result == null) result = new CommunicationStatistics();
                    result.Merge(statistic);
                }

                //Command and its execution
                PtlCommand commandDigest = null;
                lock (this.GetSyncRoot())
                {
                    if (result == null || result.TotalCount == 0)
                    {
                        if (this.GetDeferredCommands().Count > 0)
                            commandDigest = this.GetDeferredCommands()[0];
                    }
                }

                if (commandDigest != null)
                {
                    if (result == null)
                        result = new CommunicationStatistics();

                    //Get command to execute
                    ExecutionResult commandResult = commandDigest.Execute(this, communicationClient);
                    // Statistics are merged whether or not the command succeeded. A failed command
                    // stays at the head of the list and is tried again on a later call, unless a
                    // single-slot Display or Clear empties the list first.
                    result.Merge(commandResult.GetStatistics());

                    //If execution is done, remove it.
                    if (commandResult.GetSuccess())
                    {
                        lock (this.GetSyncRoot())
                        {
                            this.GetDeferredCommands().Remove(commandDigest);
                        }

                        LogLightModesCommand teraDisplayCommand = commandDigest as LogLightModesCommand;
                        ClearTeraLogged teraClearCommand = commandDigest as ClearTeraLogged;
                        // The appearance takes the modes that were sent, written by index into its
                        // MaxLightsCount slots.
                        if (teraDisplayCommand != null)
                        {
                            LightModeCommands.LightModesCommand displayCommandInfo = (LightModeCommands.LightModesCommand)teraDisplayCommand.Protocol;
                            for (int i = 0; i < displayCommandInfo.LightModes.Count; i++)
                                this.CurrentAppearance.LightModes[i] = displayCommandInfo.LightModes[i].Clone();
                            this.OnAppearanceChanged(EventArgs.Empty);
                        }
                        else if (teraClearCommand != null)
                        {
                            // A successful clear resets every appearance slot to the default mode.
                            for (int i = 0; i < this.CurrentAppearance.LightModes.Count; i++)
                                this.CurrentAppearance.LightModes[i] = LightMode.Default;
                            this.OnAppearanceChanged(EventArgs.Empty);
                        }
                    }
                }
            }

            return result;
        }
    }
}
