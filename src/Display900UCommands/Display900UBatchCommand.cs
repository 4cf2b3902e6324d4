/*
 * Drives a 900U display through a batch of items, one protocol stage per Execute call. If items
 * are still pending and the device has room, a call sends one display page. Otherwise it may poll
 * key status to collect results for items already on the device. It can then send a brightness or
 * status protocol that an earlier step queued. The parallel pending lists, the stored and
 * collected item lists and the queued-protocol flags persist between calls, and each stage mirrors
 * the front stored item into the device's CurrentAppearance and raises the matching device events.
 * Success is reported only once every pending item has been sent and stored items are settled;
 * HasPendingWork shows whether stored items or queued protocols remain.
 */
using Commands;
using Execution;
using Ptl.Device;
using Ptl.Device.Communication;
using Display900UProtocols;
using KeyStatusModels;
using KeyStatusProtocols;
using BrightnessProtocols;
using StatusProtocols;
using StringTable;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Communication = Ptl.Device.Communication;
using Properties = Ptl.Device.Properties;
using Log = Ptl.Device.Log;

namespace Display900UCommands
{
    [Serializable]
    class Display900UBatchCommand : PtlCommand
    {
        /// <summary>
        /// Caller's collection as passed in. It is only stored and returned by GetItems; sending
        /// and collecting work on the copies in pendingItems and storedItems.
        /// </summary>
        private readonly ICollection<Communication.Command.Display900UItem> items;

        /// <summary>
        /// Items not yet sent to the device, kept index-aligned with pendingLights and
        /// pendingSounds. Every removal takes index 0 from all three lists, and every clear empties
        /// all three, so the lights and sounds stay paired with their items.
        /// </summary>
        private readonly List<Communication.Command.Display900UItem> pendingItems = new List<Communication.Command.Display900UItem>();

        /// <summary>
        /// Replaced by the constructor argument, with null turned into LightMode.Default, so it is
        /// never null after the public constructor.
        /// </summary>
        private readonly Communication.Command.LightMode light = Communication.Command.LightMode.Default;

        private readonly List<Communication.Command.LightMode> pendingLights = new List<Communication.Command.LightMode>();

        private readonly Communication.Command.SoundMode sound;

        private readonly List<Communication.Command.SoundMode> pendingSounds = new List<Communication.Command.SoundMode>();

        private readonly Communication.Command.SurfaceBackground background;

        private readonly bool raisesPressedEvent;

        /// <summary>
        /// When set, collecting every stored item shows the device's F1OkColorAfterPress light
        /// instead of the default light. It also stops clearPending from being set, so no status
        /// protocol follows.
        /// </summary>
        private readonly bool enableF1OkColorAfterPress;

        /// <summary>
        /// Pause after each successful display send, blocking the executing thread; zero or a
        /// negative value skips it.
        /// </summary>
        private readonly Int32 sleepMilliseconds;

        /// <summary>
        /// Items already sent to the device and awaiting collection, in FIFO order; index 0 is the
        /// item mirrored into CurrentAppearance.
        /// </summary>
        private readonly List<Communication.Command.Display900UItem> storedItems = new List<Communication.Command.Display900UItem>();

        /// <summary>
        /// Items matched to scan values in the latest poll that returned any. Its count becomes the
        /// Page of the next display protocol.
        /// </summary>
        private readonly List<Communication.Command.Display900UItem> collectedItems = new List<Communication.Command.Display900UItem>();

        /// <summary>
        /// Set once and never reset in this class, so a command instance queues the brightness
        /// protocol at most once.
        /// </summary>
        private Boolean brightnessScheduled = false;

        private Boolean brightnessPending = false;

        /// <summary>
        /// Number of scan values from the poll that scheduled brightness, truncated to a byte.
        /// </summary>
        private Byte brightness;

        /// <summary>
        /// Queues a status protocol, which is sent in the same Execute call that sets it.
        /// </summary>
        private Boolean clearPending = false;

        /// <summary>
        /// Items that are only pending are not counted, so a command that has sent nothing yet
        /// reports no pending work.
        /// </summary>
        internal Boolean HasPendingWork() => storedItems.Count > 0 || brightnessPending || clearPending;

        /// <summary>
        /// Leaves items null and every other field at its initializer.
        /// </summary>
        private Display900UBatchCommand()
        {
        }

        public Display900UBatchCommand(ICollection<Communication.Command.Display900UItem> items,
                                   Communication.Command.LightMode light,
                                   Communication.Command.SoundMode sound,
                                   Communication.Command.SurfaceBackground background,
                                   Boolean raisesPressedEvent,
                                   Boolean enableF1OkColorAfterPress,
                                   Int32 sleepMilliseconds)
        {
            // Both an empty collection and a null element raise ArgumentNullException.
            if (items == null || items.Count == 0)
            {
                throw new ArgumentNullException(StringLookup.GetString(1552));
            }
            foreach (Communication.Command.Display900UItem e1 in items)
            {
                if (e1 == null)
                {
                    throw new ArgumentNullException(StringLookup.GetString(1552));
                }
            }
            // Only the reference is kept. The pending lists are filled once below, so later
            // changes to the caller's collection do not reach them.
            this.items = items;
            this.light = light ?? Communication.Command.LightMode.Default;
            this.sound = sound;
            this.background = background;
            this.raisesPressedEvent = raisesPressedEvent;
            this.enableF1OkColorAfterPress = enableF1OkColorAfterPress;
            this.sleepMilliseconds = sleepMilliseconds;
            // Every item starts with the same light and sound. For example, three items give three
            // entries in each of the three pending lists.
            foreach (Communication.Command.Display900UItem item in this.items)
            {
                this.pendingItems.Add(item);
                this.pendingLights.Add(this.light);
                this.pendingSounds.Add(this.sound);
            }
        }

        /// <summary>
        /// These getters return constructor values, not the per-item pending or stored state.
        /// </summary>
        public ICollection<Communication.Command.Display900UItem> GetItems() => this.items;

        public Communication.Command.LightMode GetLight() => this.light;

        public Communication.Command.SoundMode GetSound() => this.sound;

        public Communication.Command.SurfaceBackground GetBackground() => this.background;

        public Boolean GetRaisesPressedEvent() => this.raisesPressedEvent;

        public Boolean GetEnableF1OkColorAfterPress() => this.enableF1OkColorAfterPress;

        public Int32 GetSleepMilliseconds() => this.sleepMilliseconds;

        /// <summary>
        /// Marks the first count pending items as already on the device without sending anything.
        /// count must be between 1 and the pending count, and the stored total must stay within
        /// MaxDeviceStoredItemsCount. For example, with 5 pending and 2 stored, count 3 requires
        /// the limit to be at least 5.
        /// </summary>
        internal void MoveToStored(Int32 count)
        {
            if (count <= 0 || count > this.pendingItems.Count || count + this.storedItems.Count > Ptl900U.MaxDeviceStoredItemsCount)
            {
                throw new ArgumentOutOfRangeException(StringLookup.GetString(5512));
            }
            for (Int32 i = 0; i < count; i++)
            {
                // Taking from the front keeps storedItems in the same order as display order.
                Communication.Command.Display900UItem item = this.pendingItems[0];
                this.pendingItems.RemoveAt(0);
                this.pendingLights.RemoveAt(0);
                this.pendingSounds.RemoveAt(0);
                this.storedItems.Add(item);
            }
        }

        /// <summary>
        /// Builds a fresh command whose items are the stored items followed by the pending ones,
        /// with the same settings. Per-item lights and sounds revert to the command-wide values,
        /// and collected items and flags are not carried over. If both lists are empty, the
        /// constructor throws.
        /// </summary>
        internal Display900UBatchCommand MergeBatch()
        {
            List<Communication.Command.Display900UItem> merged = new List<Communication.Command.Display900UItem>();
            foreach (Communication.Command.Display900UItem stored in this.storedItems)
            {
                merged.Add(stored);
            }
            foreach (Communication.Command.Display900UItem pending in this.pendingItems)
            {
                merged.Add(pending);
            }
            return new Display900UBatchCommand(merged, this.light, this.sound, this.background, this.raisesPressedEvent, this.enableF1OkColorAfterPress, this.sleepMilliseconds);
        }

        internal override ExecutionResult Execute(Ptl.Device.PtlDevice device, ICommunicationClient client)
        {
            if (device == null)
            {
                throw new ArgumentNullException(StringLookup.GetString(538));
            }
            if (client == null)
            {
                throw new ArgumentNullException(StringLookup.GetString(30));
            }

            ExecutionResult result = new ExecutionResult();
            // The cast is outside the try block, so a device that is not a Ptl900U throws to the
            // caller instead of landing in result.Error.
            Ptl900U ptl900U = (Ptl900U)device;
            String at = client.Name + StringLookup.GetString(554) + device.Address.ToString();
            // comStat records only this call's protocol timings and is returned with the result;
            // the device's own statistics receive the same samples.
            CommunicationStatistics comStat = new CommunicationStatistics();
            // Initialized up front so the catch block can stamp postTime even when no protocol was
            // started.
            DateTime preTime = DateTime.Now;
            DateTime postTime = DateTime.Now;
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();

            try
            {
                // Sending takes priority over polling: while pending items exist and the device
                // has room, no key status is read.
                if (this.pendingItems.Count > 0 && this.storedItems.Count < Ptl900U.MaxDeviceStoredItemsCount)
                {
                    preTime = DateTime.Now;
                    sw.Reset();
                    sw.Start();

                    Display900UProtocols.Display900UProtocol displayProtocol = new Display900UProtocols.Display900UProtocol();
                    displayProtocol.DeviceType = ptl900U.MinorType;
                    // Page is the number of items collected in the last poll, so it is 0 on the
                    // first send.
                    displayProtocol.Page = (Byte)this.collectedItems.Count;
                    // The page is capped by remaining room. Suppose the limit is 4, with 5 pending
                    // and 2 stored: j runs 0 and 1, two items are sent, and Option ends as 5 − 2 =
                    // 3 items left unsent. LightMode and SoundMode are overwritten on each pass,
                    // so the last item's values are the ones sent.
                    for (Int32 j = 0; j < this.pendingItems.Count && this.storedItems.Count + j < Ptl900U.MaxDeviceStoredItemsCount; j++)
                    {
                        displayProtocol.Items.Add(this.pendingItems[j]);
                        displayProtocol.LightMode = this.pendingLights[j];
                        displayProtocol.SoundMode = this.pendingSounds[j];
                        displayProtocol.SurfaceBackground = this.background;
                        displayProtocol.Option = (Byte)(this.pendingItems.Count - displayProtocol.Items.Count);
                    }
                    // Pending items move to stored only after this call returns. If it throws, the
                    // lists are untouched and the next call resends the same page.
                    client.Execute(ptl900U.Address, displayProtocol);
                    postTime = DateTime.Now;
                    sw.Stop();

                    TimeSpan elapsed = sw.Elapsed;
                    comStat.Add(true, elapsed);
                    ptl900U.CommunicationStatistics.Add(true, elapsed);
                    ptl900U.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client, displayProtocol, preTime, postTime));

                    // Removing index 0 once per sent item works because the page was filled from
                    // index 0 upward.
                    foreach (Communication.Command.Display900UItem disp in displayProtocol.Items)
                    {
                        this.pendingItems.RemoveAt(0);
                        this.pendingLights.RemoveAt(0);
                        this.pendingSounds.RemoveAt(0);
                        this.storedItems.Add(disp);
                    }

                    if (this.sleepMilliseconds > 0)
                    {
                        System.Threading.Thread.Sleep(this.sleepMilliseconds);
                    }
                    // Equal counts mean nothing was stored before this page, so the first item
                    // becomes the appearance; otherwise the appearance is left as it was.
                    if (displayProtocol.Items.Count == this.storedItems.Count)
                    {
                        Communication.Command.Display900UItem top = this.storedItems[0];
                        ptl900U.CurrentAppearance.BatchCode = top.BatchCode;
                        ptl900U.CurrentAppearance.Name = top.Name;
                        ptl900U.CurrentAppearance.Description = top.Description;
                        ptl900U.CurrentAppearance.Direction = top.Direction;
                        ptl900U.CurrentAppearance.Unit = top.Unit;
                        ptl900U.CurrentAppearance.Background = this.background;
                        ptl900U.CurrentAppearance.SubLocation = top.SubLocation;
                        ptl900U.CurrentAppearance.LongSubLocation = top.LongSubLocation;
                        ptl900U.CurrentAppearance.Count = top.Count;
                        ptl900U.CurrentAppearance.BigCount = top.BigCount;
                        ptl900U.CurrentAppearance.Light = this.light.Clone();
                        ptl900U.CurrentAppearance.Sound = this.sound;
                        ptl900U.CurrentAppearance.EnableF1OkColorAfterPress = this.enableF1OkColorAfterPress;
                        ptl900U.CurrentAppearance.LeftDown = top.LeftDown;
                        ptl900U.CurrentAppearance.RightDown = top.RightDown;
                        ptl900U.RaiseAppearanceChanged();
                    }

                    // Write log.
                    String items = String.Empty;
                    foreach (Communication.Command.Display900UItem item in displayProtocol.Items)
                    {
                        items += String.Format(
                                 CultureInfo.CurrentCulture,
                                 Properties.Resources.Display900USuccessfulResultItemFormat,
                                 item.BatchCode,
                                 item.Name,
                                 item.Description,
                                 item.Direction,
                                 item.Unit,
                                 item.SubLocation,
                                 item.LongSubLocation,
                                 item.Count);
                    }
                    // The logged light and sound are those of the page's last item, as set in the
                    // loop above.
                    String msg = String.Format(
                                 CultureInfo.CurrentCulture,
                                 Properties.Resources.Display900USuccessfulResultFormat,
                                 items,
                                 displayProtocol.LightMode.Color,
                                 displayProtocol.LightMode.Period,
                                 displayProtocol.LightMode.Ratio,
                                 displayProtocol.SoundMode,
                                 displayProtocol.SurfaceBackground);
                    Log.Logger.Instance.Write(at, msg, Log.LogLevel.Information);
                }
                else if (this.GetRaisesPressedEvent() && this.storedItems.Count > 0 ||
                        !this.GetRaisesPressedEvent() && (this.storedItems.Count > 1 || this.pendingItems.Count > 0))
                {
                    // Reached when no page was sent. With pressed events enabled, any stored item
                    // triggers a poll. Without them, a poll happens only if more than one item is
                    // stored or items are pending, so a lone stored item with nothing pending is
                    // not polled.
                    preTime = DateTime.Now;
                    sw.Reset();
                    sw.Start();

                    KeyStatusProtocol keyStatusProtocol = new KeyStatusProtocol();
                    KeyStatus keyStatus = client.Execute(ptl900U.Address, keyStatusProtocol);
                    postTime = DateTime.Now;
                    sw.Stop();

                    TimeSpan elapsed = sw.Elapsed;
                    comStat.Add(true, elapsed);
                    ptl900U.CommunicationStatistics.Add(true, elapsed);
                    ptl900U.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client, keyStatusProtocol, preTime, postTime));

                    // Scan values are paired with stored items by position, oldest stored item
                    // first.
                    if (keyStatus != null && keyStatus.ScanValues.Count > 0)
                    {
                        // More scan values than stored items is only logged as a warning; the
                        // extra values are ignored by the min below.
                        if (this.storedItems.Count < keyStatus.ScanValues.Count)
                        {
                            Log.Logger.Instance.Write(
                                at,
                                String.Format(CultureInfo.CurrentCulture,
                                Properties.Resources.DeviceStoredCountLitterThanCollectedCount,
                                this.storedItems.Count,
                                keyStatus.ScanValues.Count),
                                Log.LogLevel.Warning);
                        }
                        // With 3 stored and 2 scan values, min is 2: the two oldest stored items
                        // move to collectedItems and one stays stored.
                        Int32 min = Math.Min(this.storedItems.Count, keyStatus.ScanValues.Count);
                        this.collectedItems.Clear();
                        for (Int32 j = 0; j < min; j++)
                        {
                            Communication.Command.Display900UItem disp = this.storedItems[0];
                            this.storedItems.Remove(disp);
                            this.collectedItems.Add(disp);
                        }

                        // A long Fn press discards every remaining pending and stored item after
                        // the collected ones have been taken out above.
                        if (keyStatus.FnLongPressed)
                        {
                            Log.Logger.Instance.Write(
                                at,
                                String.Format(CultureInfo.CurrentCulture,
                                Properties.Resources.FnLongPressedFormat,
                                this.pendingItems.Count,
                                this.storedItems.Count),
                                Log.LogLevel.Information);

                            this.pendingItems.Clear();
                            this.pendingLights.Clear();
                            this.pendingSounds.Clear();
                            this.storedItems.Clear();
                            ptl900U.RaiseFnPressed();
                        }

                        // Queued once, when all pending items have been sent and some stored items
                        // remain. The value is this poll's scan count, so 2 scans give brightness
                        // 2. It is sent further down in this same call.
                        if (this.pendingItems.Count == 0 && this.storedItems.Count > 0 && !this.brightnessScheduled)
                        {
                            this.brightnessScheduled = true;
                            this.brightnessPending = true;
                            this.brightness = (Byte)keyStatus.ScanValues.Count;
                        }

                        // With everything collected and no F1 color requested, a status protocol
                        // is queued for later in this call.
                        if (this.pendingItems.Count == 0 && this.storedItems.Count == 0 && !this.GetEnableF1OkColorAfterPress())
                        {
                            this.clearPending = true;
                        }

                        if (this.GetRaisesPressedEvent())
                        {
                            Ptl900UPressedEventArgs e1 = new Ptl900UPressedEventArgs();
                            // ResultByItem pairs the collected item at position k with
                            // ScanValues[k].
                            for (Int32 k = 0; k < min; k++)
                            {
                                Communication.Command.Display900UItem disp = this.collectedItems[k];
                                Int32 num = keyStatus.ScanValues[k];
                                e1.ResultByItem.Add(disp, num);
                            }
                            e1.FnLongPressed = keyStatus.FnLongPressed;
                            ptl900U.RaisePressed(e1);

                            // Log
                            String items = String.Empty;
                            foreach (Int32 n in e1.ResultByItem.Values)
                            {
                                // Values are cast to UInt16 only for the log text.
                                UInt16 num = (UInt16)n;
                                items += String.Format(CultureInfo.CurrentCulture, Properties.Resources.Collect900USuccessfulResultItemFormat, num);
                            }
                            String msg = String.Format(CultureInfo.CurrentCulture, Properties.Resources.Collect900USuccessfulResultFormat, items, e1.FnLongPressed);
                            Log.Logger.Instance.Write(at, msg, Log.LogLevel.Information);
                        }

                        // Once nothing is stored, the text fields are blanked unless the F1 color
                        // is enabled and the device's F1OkColorAfterPress includes Text. The light
                        // becomes the F1 color or the default.
                        if (this.storedItems.Count == 0)
                        {
                            if (!this.enableF1OkColorAfterPress || !ptl900U.F1OkColorAfterPress.HasFlag(Communication.Command.F1OkColorAfterPress.Text))
                            {
                                ptl900U.CurrentAppearance.BatchCode = String.Empty;
                                ptl900U.CurrentAppearance.Name = String.Empty;
                                ptl900U.CurrentAppearance.Description = String.Empty;
                                ptl900U.CurrentAppearance.Direction = Communication.Command.Direction.None;
                                ptl900U.CurrentAppearance.Unit = String.Empty;
                                ptl900U.CurrentAppearance.Background = null;
                                ptl900U.CurrentAppearance.SubLocation = null;
                                ptl900U.CurrentAppearance.LongSubLocation = String.Empty;
                                ptl900U.CurrentAppearance.Count = null;
                                ptl900U.CurrentAppearance.BigCount = null;
                                ptl900U.CurrentAppearance.Sound = Communication.Command.SoundMode.Silent;
                                ptl900U.CurrentAppearance.LeftDown = String.Empty;
                                ptl900U.CurrentAppearance.RightDown = String.Empty;
                            }
                            ptl900U.CurrentAppearance.EnableF1OkColorAfterPress = this.enableF1OkColorAfterPress;
                            ptl900U.CurrentAppearance.Light = this.enableF1OkColorAfterPress ? ToLightMode(ptl900U.F1OkColorAfterPress) : Communication.Command.LightMode.Default;
                        }
                        else
                        {
                            // Otherwise the next stored item becomes the displayed appearance.
                            Communication.Command.Display900UItem top = this.storedItems[0];
                            ptl900U.CurrentAppearance.BatchCode = top.BatchCode;
                            ptl900U.CurrentAppearance.Name = top.Name;
                            ptl900U.CurrentAppearance.Description = top.Description;
                            ptl900U.CurrentAppearance.Direction = top.Direction;
                            ptl900U.CurrentAppearance.Unit = top.Unit;
                            ptl900U.CurrentAppearance.Background = this.background;
                            ptl900U.CurrentAppearance.SubLocation = top.SubLocation;
                            ptl900U.CurrentAppearance.LongSubLocation = top.LongSubLocation;
                            ptl900U.CurrentAppearance.Count = top.Count;
                            ptl900U.CurrentAppearance.BigCount = top.BigCount;
                            ptl900U.CurrentAppearance.Light = this.light.Clone();
                            ptl900U.CurrentAppearance.Sound = this.sound;
                            ptl900U.CurrentAppearance.EnableF1OkColorAfterPress = this.enableF1OkColorAfterPress;
                            ptl900U.CurrentAppearance.LeftDown = top.LeftDown;
                            ptl900U.CurrentAppearance.RightDown = top.RightDown;
                        }
                        // Raised once, whichever of the two branches above ran.
                        ptl900U.RaiseAppearanceChanged();
                    }
                    else if (keyStatus != null && keyStatus.Pressed)
                    {
                        // A press with no scan values is treated as a cancel. All pending and
                        // stored work is dropped and the appearance is reset as in the fully
                        // collected case. Cancelled is raised after AppearanceChanged.
                        Log.Logger.Instance.Write(
                                 at,
                                 String.Format(
                                 CultureInfo.CurrentCulture,
                                 StringLookup.GetString(6878),
                                 this.pendingItems.Count,
                                 this.storedItems.Count),
                                 Log.LogLevel.Information);

                        this.pendingItems.Clear();
                        this.pendingLights.Clear();
                        this.pendingSounds.Clear();
                        this.storedItems.Clear();

                        // After the clears above, this reduces to whether the F1 color is
                        // disabled.
                        if (this.pendingItems.Count == 0 && this.storedItems.Count == 0 && !this.GetEnableF1OkColorAfterPress())
                        {
                            this.clearPending = true;
                        }

                        if (!this.enableF1OkColorAfterPress || !ptl900U.F1OkColorAfterPress.HasFlag(Communication.Command.F1OkColorAfterPress.Text))
                        {
                            ptl900U.CurrentAppearance.BatchCode = String.Empty;
                            ptl900U.CurrentAppearance.Name = String.Empty;
                            ptl900U.CurrentAppearance.Description = String.Empty;
                            ptl900U.CurrentAppearance.Direction = Communication.Command.Direction.None;
                            ptl900U.CurrentAppearance.Unit = String.Empty;
                            ptl900U.CurrentAppearance.Background = null;
                            ptl900U.CurrentAppearance.SubLocation = null;
                            ptl900U.CurrentAppearance.LongSubLocation = String.Empty;
                            ptl900U.CurrentAppearance.Count = null;
                            ptl900U.CurrentAppearance.BigCount = null;
                            ptl900U.CurrentAppearance.Sound = Communication.Command.SoundMode.Silent;
                            ptl900U.CurrentAppearance.LeftDown = String.Empty;
                            ptl900U.CurrentAppearance.RightDown = String.Empty;
                        }
                        ptl900U.CurrentAppearance.EnableF1OkColorAfterPress = this.enableF1OkColorAfterPress;
                        ptl900U.CurrentAppearance.Light = this.enableF1OkColorAfterPress ? ToLightMode(ptl900U.F1OkColorAfterPress) : Communication.Command.LightMode.Default;
                        ptl900U.RaiseAppearanceChanged();
                        ptl900U.RaiseCancelled();
                    }
                    else if (keyStatus == null)
                    {
                        // A null key status is only logged and no state changes, so the next call
                        // polls again. A non-null status with no scans and no press changes
                        // nothing either.
                        Log.Logger.Instance.Write(
                                         at,
                                         StringLookup.GetString(6950),
                                         Log.LogLevel.Error);
                    }

                }

                // The flag is cleared only after the send returns. If the send throws, brightness
                // stays pending and a later call retries it.
                if (this.brightnessPending)
                {
                    preTime = DateTime.Now;
                    sw.Reset();
                    sw.Start();

                    BrightnessProtocol brightnessProtocol = new BrightnessProtocol();
                    brightnessProtocol.Brightness = this.brightness;
                    client.Execute(ptl900U.Address, brightnessProtocol);
                    postTime = DateTime.Now;
                    sw.Stop();

                    TimeSpan elapsed = sw.Elapsed;
                    comStat.Add(true, elapsed);
                    ptl900U.CommunicationStatistics.Add(true, elapsed);
                    ptl900U.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client, brightnessProtocol, preTime, postTime));
                    this.brightnessPending = false;
                }

                // As with brightness, clearPending stays set if the send throws, so a later call
                // resends the status protocol.
                if (this.clearPending)
                {
                    preTime = DateTime.Now;
                    sw.Reset();
                    sw.Start();

                    StatusProtocol statusProtocol = new StatusProtocol();
                    client.Execute(ptl900U.Address, statusProtocol);
                    postTime = DateTime.Now;
                    sw.Stop();

                    TimeSpan elapsed = sw.Elapsed;
                    comStat.Add(true, elapsed);
                    ptl900U.CommunicationStatistics.Add(true, elapsed);
                    ptl900U.RaiseExecuteProtocol(new PtlDeviceExecuteProtocolEventArgs(client, statusProtocol, preTime, postTime));
                    this.clearPending = false;

                    String msg = Properties.Resources.Clear900USuccessfulResult;
                    Log.Logger.Instance.Write(at, msg + StringLookup.GetString(7000), Log.LogLevel.Information);
                }

                // By this point clearPending is false, so success needs no pending items and
                // either no stored items, or pressed events disabled with at most one stored item.
                // The second case matches the polling rule above, which never polls a lone stored
                // item in that mode.
                if (this.pendingItems.Count == 0)
                {
                    if (!this.GetRaisesPressedEvent() && this.storedItems.Count <= 1 || this.storedItems.Count == 0 && !this.clearPending)
                    {
                        result.SetSuccess(true);
                    }
                }

                // Reset only on a call that finished without an exception; the catch block leaves
                // InError unchanged.
                device.InError = false;
            }
            catch (Exception ex)
            {
                postTime = DateTime.Now;
                sw.Stop();

                // Connection failures are neither counted in statistics nor raised as device
                // errors; they only reach result.Error.
                if (!(ex is CommunicationClientConnectException))
                {
                    TimeSpan elapsed = sw.Elapsed;
                    comStat.Add(false, elapsed);
                    ptl900U.CommunicationStatistics.Add(false, elapsed);
                    ptl900U.RaiseError(new PtlDeviceErrorEventArgs(client, ex));
                }

                // Exceptions inside the try are not rethrown; the caller sees them through
                // result.Error with this call's statistics.
                result.Error = ex;
            }
            result.SetStatistics(comStat);
            return result;
        }

        /// <summary>
        /// Each plain color and its Text-combined value map to the same LightColor. Any other
        /// value, such as Text alone, leaves Color at the LightMode default. Period and Ratio are
        /// never set here.
        /// </summary>
        private static Communication.Command.LightMode ToLightMode(Communication.Command.F1OkColorAfterPress colorAfterPress)
        {
            Communication.Command.LightMode result = new Communication.Command.LightMode();
            switch (colorAfterPress)
            {
                case Communication.Command.F1OkColorAfterPress.Red:
                case Communication.Command.F1OkColorAfterPress.TextAndRed:
                    result.Color = Communication.Command.LightColor.Red;
                    break;

                case Communication.Command.F1OkColorAfterPress.Green:
                case Communication.Command.F1OkColorAfterPress.TextAndGreen:
                    result.Color = Communication.Command.LightColor.Green;
                    break;

                case Communication.Command.F1OkColorAfterPress.Blue:
                case Communication.Command.F1OkColorAfterPress.TextAndBlue:
                    result.Color = Communication.Command.LightColor.Blue;
                    break;

                case Communication.Command.F1OkColorAfterPress.Yellow:
                case Communication.Command.F1OkColorAfterPress.TextAndYellow:
                    result.Color = Communication.Command.LightColor.Yellow;
                    break;

                case Communication.Command.F1OkColorAfterPress.Magenta:
                case Communication.Command.F1OkColorAfterPress.TextAndMagenta:
                    result.Color = Communication.Command.LightColor.Magenta;
                    break;

                case Communication.Command.F1OkColorAfterPress.Cyan:
                case Communication.Command.F1OkColorAfterPress.TextAndCyan:
                    result.Color = Communication.Command.LightColor.Cyan;
                    break;

                case Communication.Command.F1OkColorAfterPress.White:
                case Communication.Command.F1OkColorAfterPress.TextAndWhite:
                    result.Color = Communication.Command.LightColor.White;
                    break;

                default:
                    break;
            }
            return result;
        }
    }
}
