/*
 * Packs a light on/off command for one channel into a five-byte unicast message. DeviceType picks
 * the encoding. PtlXIOPort and PtlXMatrixPort use a base of 0x10 and a fixed last byte of 1,
 * ignoring Period and Ratio. All other types use a base of 0x11 and combine Period and Ratio into
 * the last byte.
 */
namespace LightOnOffProtocols
{
    using System;
    using Ptl.Device;
    using Ptl.Device.Communication.Command;
    using Ptl.Device.Communication.Protocol;
    using Ptl.Device.Communication.Protocol.Unicast;

    [Serializable]
    internal class LightOnOffProtocol : IUnicastProtocol, IProtocol
    {
        private byte channel;
        private LightOnOffPeriod period;
        private LightOnOffRatio ratio;
        private PtlDeviceType deviceType = PtlDeviceType.PtlMXP1O5;
        private byte address;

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

        public byte Channel
        {
            get
            {
                return this.channel;
            }
            set
            {
                this.channel = value;
            }
        }

        public LightOnOffPeriod Period
        {
            get
            {
                return this.period;
            }
            set
            {
                this.period = value;
            }
        }

        public LightOnOffRatio Ratio
        {
            get
            {
                return this.ratio;
            }
            set
            {
                this.ratio = value;
            }
        }

        public byte Address
        {
            get
            {
                return this.address;
            }
            set
            {
                this.address = value;
            }
        }

        public byte[] ToSendData()
        {
            byte e = 0x11;
            if ((this.DeviceType == PtlDeviceType.PtlXIOPort) || (this.DeviceType == PtlDeviceType.PtlXMatrixPort))
            {
                e = 0x10;
            }
            // Period and Ratio are OR-ed with 0x20 into a single byte.
            byte number = (byte) ((0x20 | ((byte) this.Period)) | ((byte) this.Ratio));
            if ((this.DeviceType == PtlDeviceType.PtlXIOPort) || (this.DeviceType == PtlDeviceType.PtlXMatrixPort))
            {
                number = 1;
            }
            // The channel is added to the base, so channel 2 gives 0x13 on a non-port device and
            // 0x12 on a port. The byte cast wraps sums above 255. Address goes out unchanged as
            // the fourth byte.
            return new byte[] { 6, 0, (byte) (e + this.Channel), this.Address, number };
        }
    }
}
