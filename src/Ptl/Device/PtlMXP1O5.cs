/*
 * A concrete port whose constructor sets its major type, a scanner and a lighthouse collection,
 * and which also carries a settable minor type.
 */
namespace Ptl.Device
{
    using System;

    [Serializable]
    public class PtlMXP1O5 : PtlIOPortWith600U
    {
        private PtlMXP1O5Type _minorType;

        public PtlMXP1O5()
        {
            this.MajorType = PtlDeviceType.PtlMXP1O5;
            this.Scanner = new Scanner();
            this.Lighthouses = new IOPortCollection<Lighthouse>(this, 5);
        }

        public PtlMXP1O5(byte address)
            : this()
        {
            // Goes through the Address setter, so an address outside the unicast range throws
            // ArgumentOutOfRangeException, and a valid address is copied to the controller.
            this.Address = address;
        }

        public PtlMXP1O5Type MinorType
        {
            get
            {
                return this._minorType;
            }

            set
            {
                this._minorType = value;
            }
        }
    }
}
