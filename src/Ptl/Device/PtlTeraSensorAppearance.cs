/*
 * Holds one light mode per slot for a Tera sensor, with the slot count taken from
 * PtlTeraSensor.MaxLightsCount at construction.
 */
using System;
using System.Collections.ObjectModel;
using Ptl.Device.Communication.Command;

namespace Ptl.Device
{
    [Serializable]
    public class PtlTeraSensorAppearance
    {
        private readonly Collection<LightMode> lightModes = new Collection<LightMode>();

        /// <summary>
        /// Each slot gets its own new LightMode instance rather than LightMode.Default.
        /// </summary>
        public PtlTeraSensorAppearance()
        {
            for (int i = 0; i < PtlTeraSensor.MaxLightsCount; i++)
                this.lightModes.Add(new LightMode());
        }

        public Collection<LightMode> LightModes
        {
            get { return this.lightModes; }
        }
    }
}
