using Ptl.Device.Communication;
using Xunit;

namespace Ptl.Device.Tests
{
    public class ProtocolFrameTests
    {
        [Fact]
        public void CrcIsModbusCrc16LowByteFirst()
        {
            // Read 8 holding registers at address 1 of unit 2: 02 03 00 01 00 08, CRC 15 FF.
            byte[] frame = { 0x02, 0x03, 0x00, 0x01, 0x00, 0x08 };
            Assert.Equal(new byte[] { 0x15, 0xFF }, Crc.Calculate(frame, 0, frame.Length));
        }
    }
}
