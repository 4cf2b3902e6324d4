/*
 * Carries a scanned barcode for an event; the public constructor and the setter both reject null
 * or empty text with ArgumentNullException.
 */
using System;

namespace Ptl.Device {
    [Serializable]
    public class ScannedBarcodeEventArgs : EventArgs {
        private string _barcode;
        public string Barcode {
            get {
                return this._barcode;
            }
            set {
                if (string.IsNullOrEmpty(value)) {
                    throw new ArgumentNullException("value");
                }

                this._barcode = value;
            }
        }
        /// <summary>
        /// This constructor leaves Barcode null; being private, only code inside the class can
        /// create such an instance.
        /// </summary>
        private ScannedBarcodeEventArgs() { }
        public ScannedBarcodeEventArgs(string barcode) {
            if (string.IsNullOrEmpty(barcode)) {
                throw new ArgumentNullException("barcode");
            }

            this._barcode = barcode;
        }
    }
}
