namespace Ptl.Device {
    using System;

    /// <summary>
    /// Defines a port with 20 bit input.
    /// </summary>
    [Serializable]
    public class PtlXMatrixPort : PtlIOPortWith600U {
        private PtlXMatrixPortType minorType;

        /// <summary>
        /// Initializes a new instance of the <see cref="PtlXMatrixPort"/> class.
        /// </summary>
        public PtlXMatrixPort() {
            this.MajorType = PtlDeviceType.PtlXMatrixPort;
            // Each port gets its own scanner instance.
            this.Scanner = new Scanner();
            // The light tower collection is bound to this port with 0x00 as its second argument;
            // PtlXDO10RFID passes 0x0A.
            this.Lighthouses = new IOPortCollection<Lighthouse>(this, 0x00);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PtlXMatrixPort"/> class.
        /// </summary>
        /// <param name="address">
        ///   The address.
        /// </param>
        public PtlXMatrixPort(byte address)
            : this() {
            this.Address = address;
        }

        /// <summary>
        /// Gets or sets the minor type of this instance.
        /// </summary>
        /// <value>The minor type of this instance.</value>
        public PtlXMatrixPortType MinorType {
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
