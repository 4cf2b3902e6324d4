/*
 * Sends a fixed five-byte query and decodes the fourth byte of a five-byte reply into a
 * PortBitmap. The bitmap holds five bit values plus the raw byte.
 */
namespace PortBitmapUnicastProtocols
{
    /// <summary>
    /// 输出端口状态查询 协议
    /// </summary>
    internal class PortBitmapUnicastProtocol : Ptl.Device.Communication.Protocol.Unicast.IUnicastProtocol<PortBitmaps.PortBitmap>
    {
        #region Ptl.Device.Communication.Protocol.Unicast.IUnicastProtocol 成员

        public PortBitmaps.PortBitmap FromReceivedData(byte[] receivedData)
        {
            PortBitmaps.PortBitmap bitmap = new PortBitmaps.PortBitmap();

            if (receivedData.Length == 5)
            {
                // The binary string lists the most significant bit first, and each digit is
                // inserted at the front, so Positions[0] ends up as bit 0. For example, 0x13 gives
                // the string 00010011 and then the list [1,1,0,0,1,0,0,0].
                string str = System.Convert.ToString(receivedData[3], 2).PadLeft(8, '0');

                for (int i = 0; i < str.Length; i++)
                {
                    char temp = str[i];
                    bitmap.Positions.Insert(0, int.Parse(temp.ToString()));
                }

                // Keeps only bits 0 to 4, so 0x13 leaves [1,1,0,0,1]. Replies of any other length
                // return an empty list and Flags 0.
                bitmap.Positions.RemoveRange(5, 3);

                bitmap.Flags = receivedData[3];
            }

            return bitmap;
        }

        public byte[] ToSendData()
        {
            return new byte[] { 0x03, 0x02, 0xFF, 0x00, 0x0C };
        }

        #endregion
    }
}
