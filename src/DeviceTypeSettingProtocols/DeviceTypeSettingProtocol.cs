/*
 * Packs a device-type setting into a five-byte unicast message. The third byte is 2 for PtlXIOPort
 * and PtlXMatrixPort and 5 for every other type.
 */
namespace DeviceTypeSettingProtocols
{
    using System;
    using Ptl.Device;
    using Ptl.Device.Communication.Protocol;
    using Ptl.Device.Communication.Protocol.Unicast;

    [Serializable]
    internal class DeviceTypeSettingProtocol : IUnicastProtocol, IProtocol
    {
        /// <summary>
        /// Defaults to PtlMXP1O5, so an instance whose type is never set sends 5.
        /// </summary>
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
            if ((this.DeviceType == PtlDeviceType.PtlXIOPort) || (this.DeviceType == PtlDeviceType.PtlXMatrixPort))
            {
                e = 2;
            }
            return new byte[] { 6, 0, e, 0, 0 };
        }
    }
}
