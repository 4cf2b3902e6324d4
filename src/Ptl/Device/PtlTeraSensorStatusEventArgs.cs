using System;

namespace Ptl.Device
{
    /// <summary>
    /// Provides data for the PtlTeraSensorStatus event.
    /// </summary>
    public class PtlTeraSensorStatusEventArgs : EventArgs
    {
        private int _index;

        private PtlTeraSensorStatus _ptlTeraSensorStatus;


        /// <summary>
        /// Initializes a new instance of the <c>PtlTeraSensorStatusEventArgs</c> class
        /// with the specified PTL TERA Sensor index and status.
        /// </summary>
        /// <param name="index">The PTL TERA Sensor index.</param>
        /// <param name="status">The PTL TERA Sensor status.</param>
        public PtlTeraSensorStatusEventArgs(int index, PtlTeraSensorStatus status)
        {
            // The values are stored as given; the index and status are not range-checked or
            // validated here.
            Index = index;
            PtlTeraSensorStatus = status;
        }

        /// <summary>
        /// Gets or sets the PTL TERA Sensor index.
        /// </summary>
        /// <value>The PTL TERA Sensor index.</value>
        /// <since>1.5.10.5</since>
        public int Index
        {
            // Read-only to callers because the setter is private; the value is fixed once the
            // event data is constructed.
            get { return _index; }
            private set { _index = value; }
        }

        /// <summary>
        /// Gets or sets the PTL TERA Sensor status.
        /// </summary>
        /// <value>The PTL TERA Sensor status.</value>
        /// <since>1.5.10.5</since>
        public PtlTeraSensorStatus PtlTeraSensorStatus
        {
            // Read-only to callers, so handlers all see the same status that was passed to the
            // constructor.
            get { return _ptlTeraSensorStatus; }
            private set { _ptlTeraSensorStatus = value; }
        }
    }
}
