/*
 * Decodes a sensor reading from at least four bytes: an unsigned big-endian humidity followed by a
 * signed big-endian temperature.
 */
using System;

namespace Ptl.Device
{
    public class THS_Value
    {
        private UInt16 _humidity;
        private Int16 _temperature;

        public THS_Value(byte[] data)
        {
            // Bytes are swapped before BitConverter, which reads host order. On a little-endian
            // host, {0x01,0xF4,0xFF,0x9C} gives humidity 500 and temperature -100.
            Humidity = BitConverter.ToUInt16(new byte[] { data[1], data[0] }, 0);
            Temperature = BitConverter.ToInt16(new byte[] { data[3], data[2] }, 0);
        }

        public UInt16 Humidity
        {
            get { return _humidity; }
            private set { _humidity = value; }
        }

        public Int16 Temperature
        {
            get { return _temperature; }
            private set { _temperature = value; }
        }
    }
}
