/*
 * Holds the per-slot light modes and counts that a pick bar last had accepted by the device;
 * PtlPickBar writes them by index after a successful command and reads them in Refresh.
 */
using System;
using System.Collections.ObjectModel;
using Ptl.Device.Communication.Command;

namespace Ptl.Device
{
    [Serializable]
    public class PtlPickBarAppearance
    {
        private readonly Collection<LightMode> lightModes = new Collection<LightMode>();
        private readonly Collection<int> lightCounts = new Collection<int>();

        /// <summary>
        /// Creates MaxLightsCount default entries in each list, because PtlPickBar writes by index
        /// and needs every slot to exist.
        /// </summary>
        public PtlPickBarAppearance()
        {
            for (int i = 0; i < PtlPickBar.MaxLightsCount; i++)
                this.lightModes.Add(LightMode.Default);
            for (int i = 0; i < PtlPickBar.MaxLightsCount; i++)
                this.lightCounts.Add(0);
        }

        public Collection<LightMode> LightModes
        {
            get { return this.lightModes; }
        }

        public Collection<int> LightCounts
        {
            get { return this.lightCounts; }
        }
    }
}
