/*
 * Reserved one-byte addresses: 0x00 is broadcast and 0x01 to 0xf7 unicast, followed by multicast
 * at 0xf8 and XGate at 0xf9.
 */
namespace Ptl.Device.Communication
{
    public static class SpecialAddress
    {
        public const byte BroadcastProtocolAddress = 0x00;
        public const byte UnicastProtocolMinAddress = 0x01;
        public const byte UnicastProtocolMaxAddress = 0xf7;
        public const byte MulticastProtocolAddress = 0xf8;
        public const byte XGateProtocolAddress = 0xf9;
    }
}
