/*
 * Drives a pick bar whose lights each carry a mode and a count. Public Display and Clear calls
 * update an intended per-light state and queue command objects on the device's deferred list.
 * ProcessCommands later sends those commands through a communication client. Before sending, it
 * folds the queued display and clear commands into one command built from the intended state, so
 * only the latest wanted picture goes out. CurrentAppearance changes and AppearanceChanged fires
 * only after a command succeeds, so intended state and appearance can differ while commands are
 * pending or failing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Ptl.Device.Communication.Command;
using Commands;
using Execution;
using DisplayLightModesCommands;
using ClearStatusCommands;

namespace Ptl.Device
{
    [Serializable]
    public class PtlPickBar : PtlDevice
    {
        /// <summary>
        /// Fills both intended lists with one default entry per slot, using MaxLightsCount as it
        /// stands at construction. Later index writes into these lists rely on that size.
        /// </summary>
        public PtlPickBar()
        {
            this.MajorType = PtlDeviceType.PtlPickBar;
            for (int i = 0; i < MaxLightsCount; i++)
                this.IntendedLightModes.Add(LightMode.Default);
            for (int i = 0; i < MaxLightsCount; i++)
                this.IntendedLightCounts.Add(0);
        }

        public PtlPickBar(byte address) : this()
        {
            this.Address = address;
        }

        /// <summary>
        /// Shared by every pick bar. It bounds light indexes, list lengths and LightsCount. It also
        /// sizes the intended lists, the appearance lists and the default-filled command built in
        /// ProcessCommands.
        /// </summary>
        public static int MaxLightsCount { get; set; } = 20;

        /// <summary>
        /// Starts at MaxLightsCount as it is when the instance is created.
        /// </summary>
        private int lightsCount = PtlPickBar.MaxLightsCount;
        public int LightsCount
        {
            get { return this.lightsCount; }
            // Clamps into 0..MaxLightsCount instead of throwing. With the default of 20, setting
            // 25 stores 20 and setting -3 stores 0. The stored value is sent as the light count of
            // every display command.
            set
            {
                if (value < 0)
                    value = 0;
                if (value > MaxLightsCount)
                    value = MaxLightsCount;

                this.lightsCount = value;
            }
        }

        private PtlPickBarType minorType = PtlPickBarType.P3;
        public PtlPickBarType MinorType
        {
            get { return this.minorType; }
            set { this.minorType = value; }
        }

        /// <summary>
        /// Per-slot mode the caller last asked for, updated as soon as a command is queued rather
        /// than when it is sent. ProcessCommands builds its combined command from this list.
        /// </summary>
        private readonly Collection<LightMode> intendedLightModes = new Collection<LightMode>();
        protected Collection<LightMode> IntendedLightModes
        {
            get { return this.intendedLightModes; }
        }

        /// <summary>
        /// Per-slot count the caller last asked for, sent as the command's durations alongside the
        /// modes.
        /// </summary>
        private readonly Collection<int> intendedLightCounts = new Collection<int>();
        protected Collection<int> IntendedLightCounts
        {
            get { return this.intendedLightCounts; }
        }

        /// <summary>
        /// State last accepted by the device, changed only in ProcessCommands after a command
        /// succeeds.
        /// </summary>
        private readonly PtlPickBarAppearance currentAppearance = new PtlPickBarAppearance();
        public PtlPickBarAppearance CurrentAppearance
        {
            get { return this.currentAppearance; }
        }

        /// <summary>
        /// Fixes the period and on/off ratio to the LightOnOffPeriod and LightOnOffRatio members
        /// shown, so callers give only the color. The overload it calls repeats the index check.
        /// </summary>
        public void Display(byte lightIndex, LightColor lightColor, int lightCount)
        {
            if (lightIndex >= MaxLightsCount)
                throw new ArgumentOutOfRangeException(Message.CommandLightIndexInvalid);

            LightMode lightMode = new LightMode();
            lightMode.Color = lightColor;
            lightMode.Period = LightOnOffPeriod.Period100;
            lightMode.Ratio = LightOnOffRatio.RatioP1V0;
            this.Display(lightIndex, lightMode, lightCount);
        }

        /// <summary>
        /// Changes one slot while keeping every other slot's intended mode and count. A null mode
        /// becomes the default, and a negative count becomes 0.
        /// </summary>
        public void Display(byte lightIndex, LightMode lightMode, int lightCount)
        {
            if (lightIndex >= MaxLightsCount)
                throw new ArgumentOutOfRangeException(Message.CommandLightIndexInvalid);

            if (lightMode == null)
                lightMode = LightMode.Default;

            if (lightCount < 0)
                lightCount = 0;

            List<LightMode> lightModes = new List<LightMode>();
            List<int> lightCounts = new List<int>();

            // The lock is held across the call to the list overload, which takes the same lock
            // again. C# locks are reentrant, so this does not block, and no other thread can
            // change the intended state between the copy and the new queue entry.
            lock (this.GetSyncRoot())
            {
                // Drops every pending command of any kind, not only displays, before the new full
                // picture is queued.
                this.GetDeferredCommands().Clear();
                // Copies by Clone, so the slot edit below does not touch the stored intended
                // modes.
                for (int i = 0; i < this.intendedLightModes.Count; i++)
                    lightModes.Add(this.intendedLightModes[i].Clone());

                lightModes[lightIndex] = lightMode;

                for (int i = 0; i < this.IntendedLightCounts.Count; i++)
                {
                    int temp = IntendedLightCounts[i];
                    lightCounts.Add(temp);
                }

                lightModes[lightIndex] = lightMode;
                lightCounts[lightIndex] = lightCount;
                this.Display(lightModes, lightCounts);
            }
        }

        /// <summary>
        /// Each color becomes a new LightMode with only Color set. A null list is taken as empty,
        /// which queues a command with no modes and leaves every intended mode unchanged.
        /// </summary>
        public void Display(IList<LightColor> lightColors, IList<int> lightCounts)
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

            this.Display(lightModes, lightCounts);
        }

        /// <summary>
        /// Resets one slot to the default mode and count 0 and resends the others unchanged. An
        /// index past the intended list size makes the List indexer throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void Clear(byte lightIndex)
        {
            List<LightMode> lightModes = new List<LightMode>();
            List<int> lightCounts = new List<int>();

            for (int i = 0; i < this.intendedLightModes.Count; i++)
                lightModes.Add(this.intendedLightModes[i].Clone());
            lightModes[lightIndex] = LightMode.Default;

            for (int i = 0; i < this.IntendedLightCounts.Count; i++)
            {
                int temp = this.IntendedLightCounts[i];
                lightCounts.Add(temp);
            }
            lightCounts[lightIndex] = 0;

            this.Display(lightModes, lightCounts);
        }

        /// <summary>
        /// Queues a clear command and resets the whole intended state to default modes and zero
        /// counts. CurrentAppearance is left alone until ProcessCommands reports success.
        /// </summary>
        public virtual void Clear()
        {
            ClearLightsProtocol clearCommand = new ClearLightsProtocol();
            ClearStatusLogged digest = new ClearStatusLogged(clearCommand);

            this.RemoveHeartbeat();

            lock (this.GetSyncRoot())
            {
                this.GetDeferredCommands().Add(digest);

                for (int i = 0; i < this.IntendedLightModes.Count; i++)
                    this.IntendedLightModes[i] = LightMode.Default;

                for (int i = 0; i < this.IntendedLightCounts.Count; i++)
                    this.IntendedLightCounts[i] = 0;
            }
        }

        /// <summary>
        /// Core display path that the other overloads reach. Both lists may be shorter than
        /// MaxLightsCount. The queued command carries only the given entries, and only that many
        /// intended modes and counts are overwritten, so 3 modes on a 20-slot bar leave slots 3 to
        /// 19 with their previous intended values. A null element in lightModes throws
        /// NullReferenceException at Clone.
        /// </summary>
        public virtual void Display(IList<LightMode> lightModes, IList<int> lighCounts)
        {
            if (lightModes == null)
                lightModes = new List<LightMode>();
            if(lightModes.Count > MaxLightsCount)
                throw new ArgumentOutOfRangeException(Message.LightModesCountTooLarge);

            if (lighCounts == null)
                lighCounts = new List<int>();
            if(lighCounts.Count > MaxLightsCount)
                throw new ArgumentOutOfRangeException(Message.LightCountsCountTooLarge);

            // The command is built outside the lock from clones, so later changes to the caller's
            // LightMode objects do not reach it.
            LightCommandProtocol displayCommand = new LightCommandProtocol();
            displayCommand.SetLightCount(this.lightsCount);
            foreach (LightMode lightMode in lightModes)
                displayCommand.GetLightModes().Add(lightMode.Clone());
            foreach (int lightCount in lighCounts)
                displayCommand.GetDurations().Add(lightCount);
            DisplayLightModesCommand digest = new DisplayLightModesCommand(displayCommand);

            this.RemoveHeartbeat();

            lock (this.GetSyncRoot())
            {
                this.GetDeferredCommands().Add(digest);

                for (int i = 0; i < lightModes.Count; i++)
                    this.IntendedLightModes[i] = lightModes[i].Clone();

                for (int i = 0; i < lighCounts.Count; i++)
                    this.IntendedLightCounts[i] = lighCounts[i];
            }
        }

        /// <summary>
        /// Sets the lock and error flags to null rather than false, then queues a clear that also
        /// resets the intended state.
        /// </summary>
        public override void Initialize()
        {
            this.ClearCommandQueue();
            this.ResetCommunicationStatistics();
            this.IsLocked = null;
            this.InError = null;

            this.Clear();
        }

        /// <summary>
        /// Builds a command from CurrentAppearance, the last state the device accepted. Because it
        /// is queued as a DisplayLightModesCommand, it gets folded into the intended-state command
        /// once ProcessCommands finds a display or clear at the head of the list. The statistics
        /// lock is taken before the sync root, the same order ProcessCommands uses.
        /// </summary>
        public override void Refresh()
        {
            lock (this.GetStatisticsLock())
            {
                LightCommandProtocol displayCommand = new LightCommandProtocol();
                displayCommand.SetLightCount(this.lightsCount);
                foreach (LightMode lightMode in this.CurrentAppearance.LightModes)
                    displayCommand.GetLightModes().Add(lightMode.Clone());
                foreach (int lightCount in this.CurrentAppearance.LightCounts)
                    displayCommand.GetDurations().Add(lightCount);

                DisplayLightModesCommand digest = new DisplayLightModesCommand(displayCommand);

                this.RemoveHeartbeat();

                lock (this.GetSyncRoot())
                {
                    this.GetDeferredCommands().Add(digest);
                }
            }
        }

        /// <summary>
        /// Base processing runs first. A deferred command is taken only when base returned null or
        /// a total count of 0, so at most one deferred command executes per call. The method
        /// returns null when base returned null and nothing was executed.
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

                    // When the head of the list is a display or clear, all queued displays and
                    // clears are replaced by one display command built from the intended state.
                    // For example, a list Display followed by Clear() leaves the intended state
                    // all default, so one all-default command with zero counts is sent instead of
                    // two.
                    if (commandDigest is DisplayLightModesCommand || commandDigest is ClearStatusLogged)
                    {
                        // Starts with MaxLightsCount default entries, so the indexed writes below
                        // always have a slot to fill and any slot past the intended lists stays
                        // default.
                        LightCommandProtocol lastDisplayCommand = new LightCommandProtocol();
                        lastDisplayCommand.SetLightCount(this.LightsCount);
                        for (int i = 0; i < PtlPickBar.MaxLightsCount; i++)
                        {
                            lastDisplayCommand.GetLightModes().Add(LightMode.Default);
                        }
                        for (int i = 0; i < PtlPickBar.MaxLightsCount; i++)
                        {
                            lastDisplayCommand.GetDurations().Add(0);
                        }
                        List<PtlCommand> commandDigests = new List<PtlCommand>();
                        for (int i = 0; i < this.GetDeferredCommands().Count; i++)
                        {
                            PtlCommand tmp = this.GetDeferredCommands()[i];
                            if (tmp is DisplayLightModesCommand || tmp is ClearStatusLogged)
                            {
                                commandDigests.Add(tmp);
                            }
                        }

                        for(int i=0;i<this.intendedLightModes.Count;i++)
                        {
                            lastDisplayCommand.GetLightModes()[i] = this.intendedLightModes[i].Clone();
                        }
                        for(int i=0;i<this.intendedLightCounts.Count;i++)
                        {
                            lastDisplayCommand.GetDurations()[i] = this.intendedLightCounts[i];
                        }
                        DisplayLightModesCommand tempCommand = new DisplayLightModesCommand(lastDisplayCommand);

                        // Commands of other types keep their places. The combined command is
                        // appended at the end, yet it is the one executed now.
                        foreach (PtlCommand tmp in commandDigests)
                        {
                            this.GetDeferredCommands().Remove(tmp);
                        }
                        this.GetDeferredCommands().Add(tempCommand);

                        commandDigest = tempCommand;
                    }
                }

                // Execute runs without the sync root held, so Display and Clear calls on other
                // threads can keep changing the queue and the intended state meanwhile.
                if (commandDigest != null)
                {
                    if (result == null)
                        result = new CommunicationStatistics();

                    //Get command to execute
                    ExecutionResult commandResult = commandDigest.Execute(this, communicationClient);
                    // Statistics are merged whether or not execution succeeded. A failed command
                    // stays in the deferred list for a later call.
                    result.Merge(commandResult.GetStatistics());

                    //If execution is done, remove it.
                    if (commandResult.GetSuccess())
                    {
                        lock (this.GetSyncRoot())
                        {
                            this.GetDeferredCommands().Remove(commandDigest);
                        }

                        DisplayLightModesCommand pickBarDisplayCommand = commandDigest as DisplayLightModesCommand;
                        ClearStatusLogged pickBarClearCommand = commandDigest as ClearStatusLogged;
                        // The appearance takes the values actually sent, written by index. The
                        // command built above holds MaxLightsCount entries, matching the
                        // appearance list size.
                        if (pickBarDisplayCommand != null)
                        {
                            LightCommandProtocol displayCommandInfo = (LightCommandProtocol)pickBarDisplayCommand.Protocol;
                            for (int i = 0; i < displayCommandInfo.GetLightModes().Count; i++)
                                this.CurrentAppearance.LightModes[i] = displayCommandInfo.GetLightModes()[i].Clone();
                            for (int i = 0; i < displayCommandInfo.GetDurations().Count; i++)
                                this.CurrentAppearance.LightCounts[i] = displayCommandInfo.GetDurations()[i];

                            this.OnAppearanceChanged(EventArgs.Empty);
                        }
                        else if (pickBarClearCommand != null)
                        {
                            for (int i = 0; i < this.CurrentAppearance.LightModes.Count; i++)
                                this.CurrentAppearance.LightModes[i] = LightMode.Default;

                            for (int i = 0; i < this.CurrentAppearance.LightCounts.Count; i++)
                                this.CurrentAppearance.LightCounts[i] = 0;

                            this.OnAppearanceChanged(EventArgs.Empty);
                        }
                    }
                }
            }

            return result;
        }
    }
}
