namespace Ptl.Device {
    using System;

    /// <summary>
    /// Defines a port with 10 bit input.
    /// </summary>
    [Serializable]
    public class PtlXDO10RFID : PtlIOPortWith600U {
        private PtlXDO10RFIDType minorType;

        /// <summary>
        /// Initializes a new instance of the <see cref="PtlXDO10RFID"/> class.
        /// </summary>
        public PtlXDO10RFID() {
            this.MajorType = PtlDeviceType.PtlXDO10RFID;
            // Each port gets its own scanner instance.
            this.Scanner = new Scanner();
            // The light tower collection is bound to this port with 0x0A as its second argument,
            // unlike PtlXMatrixPort, which uses 0x00.
            this.Lighthouses = new IOPortCollection<Lighthouse>(this, 0x0A);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PtlXDO10RFID"/> class.
        /// </summary>
        /// <param name="address">
        ///   The address.
        /// </param>
        public PtlXDO10RFID(byte address)
            : this() {
            this.Address = address;
        }

        /// <summary>
        /// Gets or sets the minor type of this instance.
        /// </summary>
        /// <value>The minor type of this instance.</value>
        public PtlXDO10RFIDType MinorType {
            get {
                return this.minorType;
            }

            set {
                // Only stored here; setting it does not reconfigure the scanner or the light
                // towers.
                this.minorType = value;
            }
        }
    }
}
