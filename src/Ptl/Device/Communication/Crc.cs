/*
 * Computes the Modbus CRC-16 over a byte range. Example: the ASCII bytes "123456789" give 0x4B37,
 * which is returned as 37 4B.
 */
namespace Ptl.Device.Communication
{
    /// <summary>
    /// Modbus CRC-16 校验（多项式 0xA001，初值 0xFFFF），低字节在前。
    /// </summary>
    internal static class Crc
    {
        public static byte[] Calculate(byte[] data, int offset, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }

            // The low byte comes first, the order in which the checksum is appended to a frame.
            return new byte[] { (byte)(crc & 0xFF), (byte)(crc >> 8) };
        }
    }
}
