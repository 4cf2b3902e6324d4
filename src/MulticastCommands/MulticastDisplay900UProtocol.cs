/*
 * Sends one Display900UItem to several 900U devices on one bus. The display settings are held in
 * an inner single-item Display900UProtocol, and its frame is wrapped in the shared multicast
 * header by MulticastFrameProtocol.Pack.
 */
namespace MulticastCommands
{
    using System;
    using System.Collections.Generic;
    using Display900UProtocols;
    using MulticastRequests;
    using Ptl.Device;
    using Ptl.Device.Communication.Command;
    using Ptl.Device.Communication.Protocol.Multicast;

    /// <summary>
    /// 组播显示 900U：bus n addr1..addrN，后接同一条目的单播显示帧。
    /// </summary>
    [Serializable]
    internal class MulticastDisplay900UProtocol : IMulticastProtocol
    {
        private readonly List<byte> addressSet = new List<byte>();
        /// <summary>
        /// The setters write straight into this inner protocol, so the values are kept until the
        /// next ToSendData call.
        /// </summary>
        private readonly Display900UProtocol display = new Display900UProtocol();
        private byte busIndex;

        public Display900UItem Item { get; set; }

        public void SetBusIndex(byte value)
        {
            this.busIndex = value;
        }

        public ICollection<byte> GetAddressSet()
        {
            return this.addressSet;
        }

        public void SetDeviceType(Ptl900UType value)
        {
            this.display.DeviceType = value;
        }

        public void SetLightMode(LightMode value)
        {
            this.display.LightMode = value;
        }

        public void SetSoundMode(SoundMode value)
        {
            this.display.SoundMode = value;
        }

        public void SetSurfaceBackground(SurfaceBackground value)
        {
            this.display.SurfaceBackground = value;
        }

        public byte[] ToSendData()
        {
            // The inner item list is cleared first so that repeated calls send only the current
            // Item rather than piling up earlier ones.
            this.display.Items.Clear();
            this.display.Items.Add(this.Item);
            return MulticastFrameProtocol.Pack(this.busIndex, this.addressSet, this.display.ToSendData());
        }
    }
}
