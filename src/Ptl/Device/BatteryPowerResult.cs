/*
 * Decodes a power and voltage reading from a device reply.
 */
namespace Ptl.Device
{
    /// <summary>
    /// 表示电源搜索截位的结果。
    /// </summary>
    public class BatteryPowerResult
    {
        /// <summary>
        /// 获取设备查找到的电源的功率。
        /// </summary>
        public int Power { get; private set; }

        /// <summary>
        /// 获取设备查找到的电源的电压。
        /// </summary>
        public double Voltage { get; private set; }

        /// <summary>
        /// Reads bytes 2 to 5 big-endian; voltage is in hundredths, so 0x04, 0xB0 gives 12.00.
        /// </summary>
        public BatteryPowerResult(byte[] data)
        {
            this.Power = 256 * data[2] + data[3];
            this.Voltage = (256 * data[4] + data[5]) / 100.0;
        }
    }
}
