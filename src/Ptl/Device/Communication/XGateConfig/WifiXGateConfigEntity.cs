using System;

namespace Ptl.Device.Communication.XGateConfig
{
    /// <summary>
    /// Wifi XGate
    /// </summary>
    [Serializable]
    public class WifiXGateConfigEntity
    {
        /// <summary>
        /// None of the length limits in the remarks are checked by this class. Every setter stores
        /// any string, null included.
        /// </summary>
        private string _oldIp;
        /// <summary>
        /// Old IP address for configuring.
        /// </summary>
        /// <remarks>
        /// Max length is 20.
        /// </remarks>
        public string OldIP
        {
            get
            {
                return this._oldIp;
            }
            set
            {
                this._oldIp = value;
            }
        }

        private string _apSsid;
        /// <summary>
        /// SSID of AP.
        /// </summary>
        /// <remarks>
        /// Max length is 32.
        /// </remarks>
        public string ApSsid
        {
            get
            {
                return this._apSsid;
            }
            set
            {
                this._apSsid = value;
            }
        }

        /// <summary>
        /// Until set, this holds the enum's zero value.
        /// </summary>
        private WifiSecurityType _apSecurityType;
        /// <summary>
        /// Security type of AP
        /// </summary>
        public WifiSecurityType ApSecurityType
        {
            get
            {
                return this._apSecurityType;
            }
            set
            {
                this._apSecurityType = value;
            }
        }

        /// <summary>
        /// Until set, this holds the enum's zero value.
        /// </summary>
        private WifiEncryptionType _apEncryptionType;
        /// <summary>
        /// Encryption type of AP
        /// </summary>
        public WifiEncryptionType ApEncryptionType
        {
            get
            {
                return this._apEncryptionType;
            }
            set
            {
                this._apEncryptionType = value;
            }
        }

        /// <summary>
        /// The password is kept as a plain string field, and it is included whenever this
        /// [Serializable] entity is serialized.
        /// </summary>
        private string _apPassword;
        /// <summary>
        /// Password of AP.
        /// </summary>
        /// <remarks>
        /// Max length is 32.
        /// </remarks>
        public string ApPassword
        {
            get
            {
                return this._apPassword;
            }
            set
            {
                this._apPassword = value;
            }
        }

        private string _newIp;
        /// <summary>
        /// New IP address for configuring.
        /// </summary>
        /// <remarks>
        /// Max length is 20.
        /// </remarks>
        public string NewIP
        {
            get
            {
                return this._newIp;
            }
            set
            {
                this._newIp = value;
            }
        }

        /// <summary>
        /// Mask and Gateway share the 20-character limit of the IP fields. It is not enforced here.
        /// </summary>
        private string _mask;
        /// <remarks>
        /// Max length is 20.
        /// </remarks>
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
        /// <remarks>
        /// Max length is 20.
        /// </remarks>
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
        /// The MQTT passwords allow 33 characters, not the 32 allowed for the AP password. Both are
        /// stored as plain fields and serialized with the entity.
        /// </summary>
        private string _oldPassword;
        /// <summary>
        /// Old Password for MQTT configuring.
        /// </summary>
        /// <remarks>
        /// Max length is 33.
        /// </remarks>
        public string OldPassword
        {
            get
            {
                return this._oldPassword;
            }
            set
            {
                this._oldPassword = value;
            }
        }

        private string _newPassword;
        /// <summary>
        /// New Password for MQTT configuring.
        /// </summary>
        /// <remarks>
        /// Max length is 33.
        /// </remarks>
        public string NewPassword
        {
            get
            {
                return this._newPassword;
            }
            set
            {
                this._newPassword = value;
            }
        }
    }
}
