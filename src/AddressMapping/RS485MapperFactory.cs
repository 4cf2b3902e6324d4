/*
 * Turns a DefaultRS485AddressMapper choice into a MapRS485Address delegate, which callers then
 * invoke with a bus index and a device address.
 */
namespace AddressMapping
{
    using System;
    using Ptl.Device.Communication;

    /// <summary>
    /// 默认RS485地址映射器工厂。Original 保持设备地址不变；SplittedBy50、SplittedBy100 把每条总线的地址
    /// 依次排在 50、100 个地址一段的表中。广播、组播和 XGate 地址不映射。
    /// </summary>
    public static class RS485MapperFactory
    {
        /// <summary>
        /// Each case returns a fresh lambda. Original passes the address through unchanged, the
        /// split modes call Split with a block of 50 or 100, and any other enum value throws.
        /// </summary>
        public static MapRS485Address GetAddressMapping(DefaultRS485AddressMapper mapper)
        {
            switch (mapper)
            {
                case DefaultRS485AddressMapper.Original:
                    return (busIndex, actualAddress) => actualAddress;
                case DefaultRS485AddressMapper.SplittedBy50:
                    return (busIndex, actualAddress) => Split(busIndex, actualAddress, 50);
                case DefaultRS485AddressMapper.SplittedBy100:
                    return (busIndex, actualAddress) => Split(busIndex, actualAddress, 100);
                default:
                    throw new ArgumentOutOfRangeException("mapper");
            }
        }

        private static byte Split(byte busIndex, byte actualAddress, int size)
        {
            // Addresses outside the unicast range pass through unmapped, whatever the bus.
            if (actualAddress < SpecialAddress.UnicastProtocolMinAddress || actualAddress > SpecialAddress.UnicastProtocolMaxAddress)
            {
                return actualAddress;
            }

            // Example: bus 1 with size 50 maps address 5 to 55, while bus 0 leaves it at 5.
            return (byte)(busIndex * size + actualAddress);
        }
    }
}
