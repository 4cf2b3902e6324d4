/*
 * An abstract I/O port that owns an embedded Ptl600U controller and makes the pair behave as one
 * device. Setting Address, CommandCount, ClearCommandQueue, ResetCommunicationStatistics,
 * Initialize and Refresh each apply to both the base port and the controller. The controller's
 * Error, InErrorChanged, IsLockedChanged and ExecuteProtocol events are relayed through this port,
 * and its clear-all notification switches off every lighthouse. ProcessCommands runs the port's
 * own commands first, runs the controller's only if that pass recorded no failures, and merges
 * both sets of statistics under the statistics lock.
 */
namespace Ptl.Device
{
    using System;
    using System.Xml.Serialization;
    using Ptl.Device.Communication;
    using Ptl.Device.Communication.Command;

    [Serializable]
    [XmlInclude(typeof(PtlXMatrixPort))]
    [XmlInclude(typeof(PtlMXP1O5))]
    [XmlInclude(typeof(PtlXDO10RFID))]
    [SoapInclude(typeof(PtlMXP1O5))]
    [SoapInclude(typeof(PtlXMatrixPort))]
    [SoapInclude(typeof(PtlXDO10RFID))]
    public abstract class PtlIOPortWith600U : PtlIOPort
    {
        /// <summary>
        /// Created together with the port, so a controller exists from construction on, and the
        /// constructor wires its events straight away.
        /// </summary>
        private Ptl600U _ptl600U = new Ptl600U();

        protected PtlIOPortWith600U()
        {
            this.RegisterEvents();
        }

        /// <summary>
        /// Must stay in step with UnregisterEvents, so that a replaced controller no longer reaches
        /// this port.
        /// </summary>
        private void RegisterEvents()
        {
            this._ptl600U.Error += this.Ptl600U_Error;
            this._ptl600U.InErrorChanged += this.Ptl600U_InErrorChanged;
            this._ptl600U.IsLockedChanged += this.Ptl600U_IsLockedChanged;
            this._ptl600U.ExecuteProtocol += this.Ptl600U_ExecuteProtocol;
            this._ptl600U.AddClearAllListener(new EventHandler(this.ResetAllLightHouses));
        }

        private void UnregisterEvents()
        {
            this._ptl600U.Error -= this.Ptl600U_Error;
            this._ptl600U.InErrorChanged -= this.Ptl600U_InErrorChanged;
            this._ptl600U.IsLockedChanged -= this.Ptl600U_IsLockedChanged;
            this._ptl600U.ExecuteProtocol -= this.Ptl600U_ExecuteProtocol;
            // A new delegate for the same instance method compares equal to the one passed in
            // RegisterEvents.
            this._ptl600U.RemoveClearAllListener(new EventHandler(this.ResetAllLightHouses));
        }

        public Ptl600U Controller
        {
            get
            {
                return this._ptl600U;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(@"value");
                }

                // Order matters. Unhooking first silences the old controller. Copying this port's
                // address keeps both devices at one address. Hooking last connects the new
                // controller.
                this.UnregisterEvents();
                this._ptl600U = value;
                this._ptl600U.Address = this.Address;
                this.RegisterEvents();
            }
        }

        public override byte Address
        {
            get { return base.Address; }

            set
            {
                // Only unicast protocol addresses are accepted. The same value is also pushed to
                // the controller, so this setter keeps the two addresses equal.
                if (value < SpecialAddress.UnicastProtocolMinAddress || SpecialAddress.UnicastProtocolMaxAddress < value)
                {
                    throw new ArgumentOutOfRangeException(@"value");
                }

                base.Address = value;
                this._ptl600U.Address = value;
            }
        }

        public override int CommandCount
        {
            get
            {
                return base.CommandCount + this._ptl600U.CommandCount;
            }
        }

        public override void ClearCommandQueue()
        {
            base.ClearCommandQueue();
            this._ptl600U.ClearCommandQueue();
        }

        public override void ResetCommunicationStatistics()
        {
            base.ResetCommunicationStatistics();
            this._ptl600U.ResetCommunicationStatistics();
        }

        public override void Initialize()
        {
            base.Initialize();
            this._ptl600U.Initialize();
        }

        public override void Refresh()
        {
            base.Refresh();
            this._ptl600U.Refresh();
        }

        private void Ptl600U_Error(object sender, PtlDeviceErrorEventArgs e)
        {
            this.OnError(e);
        }

        private void Ptl600U_InErrorChanged(object sender, EventArgs e)
        {
            // Overwrites the port's InError with the controller's value whenever it changes,
            // rather than combining it with the port's own state.
            this.InError = this._ptl600U.InError;
        }

        private void Ptl600U_IsLockedChanged(object sender, EventArgs e)
        {
            this.IsLocked = this._ptl600U.IsLocked;
        }

        private void Ptl600U_ExecuteProtocol(object sender, PtlDeviceExecuteProtocolEventArgs e)
        {
            this.OnExecuteProtocol(e);
        }

        private void ResetAllLightHouses(object sender, EventArgs e)
        {
            // Turns each lighthouse off and raises its change notification, so listeners see the
            // new appearance.
            foreach (Lighthouse lighthouse in this.Lighthouses)
            {
                lighthouse.CurrentAppearance.ON = false;
                lighthouse.RaiseAppearanceChanged();
            }
        }

        internal override CommunicationStatistics ProcessCommands(ICommunicationClient communicationClient)
        {
            if (communicationClient == null)
            {
                throw new ArgumentNullException(@"communicationClient");
            }

            // Stays null unless a pass returns statistics, so the method returns null when neither
            // the port nor the controller produced any.
            CommunicationStatistics communicationStatistics = null;
            // The lock covers both passes and the merging, so they happen as one step for anyone
            // else taking the same lock.
            lock (this.GetStatisticsLock())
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

                // For example, if the base pass reports a TotalFailedCount of 2, the controller's
                // queue is left untouched this round and only the base statistics are returned.
                if (communicationStatistics == null || communicationStatistics.TotalFailedCount == 0)
                {
                    CommunicationStatistics statistics600U = this._ptl600U.ProcessCommands(communicationClient);
                    if (statistics600U != null)
                    {
                        if (communicationStatistics == null)
                        {
                            communicationStatistics = new CommunicationStatistics();
                        }

                        communicationStatistics.Merge(statistics600U);
                    }
                }
            }

            return communicationStatistics;
        }
    }
}
