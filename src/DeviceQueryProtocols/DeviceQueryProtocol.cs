/*
 * Builds a five-byte unicast query whose last byte depends on the device type, and decodes the
 * device's reply into a string. FromReceivedData reads only its argument and does not use
 * DeviceType.
 */
namespace DeviceQueryProtocols
{
    using System;
    using System.Text;
    using Ptl.Device;
    using Ptl.Device.Communication.Protocol;
    using Ptl.Device.Communication.Protocol.Unicast;

    [Serializable]
    internal class DeviceQueryProtocol : IUnicastProtocol<string>, IUnicastProtocol, IProtocol, IProtocol<string>
    {
        private PtlDeviceType deviceType = PtlDeviceType.PtlMXP1O5;

        public PtlDeviceType DeviceType
        {
            get
            {
                return this.deviceType;
            }
            set
            {
                this.deviceType = value;
            }
        }

        public byte[] ToSendData()
        {
            byte e = 5;
            // The two port types get 0 in the last byte. Every other type, including the default
            // PtlMXP1O5, gets 5.
            if ((this.DeviceType == PtlDeviceType.PtlXIOPort) || (this.DeviceType == PtlDeviceType.PtlXMatrixPort))
            {
                e = 0;
            }
            return new byte[] { 3, 0, 0, 0, e };
        }

        public string FromReceivedData(byte[] e)
        {
            // Returns null when the reply is null, has two bytes or fewer, or is shorter than its
            // declared length. For example, {0, 3, 65, 66, 67} decodes bytes 2 to 4 as UTF-8
            // "ABC".
            string str = null;
            if ((e != null) && (e.Length > 2))
            {
                byte length = e[1];
                if (e.Length >= (2 + length))
                {
                    str = Encoding.UTF8.GetString(e, 2, length);
                }
            }
            return str;
        }
    }
}
