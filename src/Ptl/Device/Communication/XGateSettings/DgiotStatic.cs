/*
 * Plain mutable holder of five network strings (IP, Mask, Gateway, DNS, MAC) with no validation or
 * formatting; the settings executor returns it from reads and sends it in writes.
 */
namespace Ptl.Device.Communication.XGateSettings
{
    public class DgiotStatic
    {
        private string _ip;
        public string IP
        {
            get
            {
                return this._ip;
            }
            set
            {
                this._ip = value;
            }
        }

        private string _mask;
        public string Mask
        {
            get
            {
                return this._mask;
            }
            set
            {
                this._mask = value;
            }
        }

        private string _gateway;
        public string Gateway
        {
            get
            {
                return this._gateway;
            }
            set
            {
                this._gateway = value;
            }
        }

        /// <summary>
        /// Values are stored exactly as given; a null or empty string is kept as is.
        /// </summary>
        private string _DNS;
        public string DNS
        {
            get
            {
                return this._DNS;
            }
            set
            {
                this._DNS = value;
            }
        }


        /// <summary>
        /// The MAC string is neither parsed nor checked.
        /// </summary>
        private string _MAC;
        public string MAC
        {
            get
            {
                return this._MAC;
            }
            set
            {
                this._MAC = value;
            }
        }
    }
}
