/*
 * Delegate mapping a bus index and an actual device address to one byte.
 */
namespace Ptl.Device.Communication
{
    public delegate byte MapRS485Address(byte busIndex, byte actualAddress);
}
