/*
 * Splits a byte into four-bit halves and formats byte arrays as spaced hexadecimal text.
 */
using System;
using System.Text;
namespace Ptl.Device
{
    /// <summary>
    /// 用于获取字节型数据的高低字节的类
    /// </summary>
    public class ByteHelper
    {
        /// <summary>
        /// 获取低四位的int型数据
        /// </summary>
        /// <param name="data">要截取的原数据</param>
        /// <returns></returns>
        public static int getLow4(byte data)
        {
            // Keeps the low nibble: 0xA7 gives 7.
            return data & 0xf;
        }
        /// <summary>
        /// 获取高四位的int型数据
        /// </summary>
        /// <param name="data">要截取的原数据</param>
        /// <returns></returns>
        public static int getHeight4(byte data)
        {
            // Keeps the high nibble: 0xA7 gives 10.
            return (data & 0xf0) >> 0x4;
        }
        /// <summary>
        /// Two uppercase digits and a space per byte, last space trimmed: 0x0A, 0xFF gives 0A FF.
        /// </summary>
        public static string ToHexStrFromByte(byte[] byteDatas)
        {
            StringBuilder builder = new StringBuilder();
                for (int i = 0; i < byteDatas.Length; i++)
                {
                    builder.Append(string.Format("{0:X2} ", byteDatas[i]));
                }
            return builder.ToString().Trim();
        }
    }
}
