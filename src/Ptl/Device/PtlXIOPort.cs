/*
 * Sets up an IO-port device whose scanner and lighthouses depend on a minor type: each constructor
 * fixes MajorType and builds the default layout, and every MinorType assignment rebuilds Scanner
 * and Lighthouses, discarding their earlier state.
 */
using System;

namespace Ptl.Device {
    [Serializable]
    public class PtlXIOPort : PtlIOPort {
        private PtlXIOPortType _minorType = default(PtlXIOPortType);
        public PtlXIOPortType MinorType {
            get {
                return this._minorType;
            }
            set {
                this._minorType = value;
                this.ResetAppearance();
            }
        }

        public PtlXIOPort()
            : base() {
            this.MajorType = PtlDeviceType.PtlXIOPort;

            this.ResetAppearance();
        }
        public PtlXIOPort(byte address)
            : this() {
            this.Address = address;
        }
        public PtlXIOPort(byte address, PtlXIOPortType minorType)
            : this(address) {
            this.MinorType = minorType;
        }

        private void ResetAppearance() {
            // P1 gets a scanner and a lighthouse collection made without this device or a count;
            // L4 drops the scanner and gets four lighthouses; any other value gets both a scanner
            // and four lighthouses.
            switch (this._minorType) {
                case PtlXIOPortType.P1:
                    this.Scanner = new Scanner();
                    this.Lighthouses = new IOPortCollection<Lighthouse>();
                    break;
                case PtlXIOPortType.L4:
                    this.Scanner = null;
                    this.Lighthouses = new IOPortCollection<Lighthouse>(this, 4);
                    break;
                default:
                    this.Scanner = new Scanner();
                    this.Lighthouses = new IOPortCollection<Lighthouse>(this, 4);
                    break;
            }
        }
    }
}
