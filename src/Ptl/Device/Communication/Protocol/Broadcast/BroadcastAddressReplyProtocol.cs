/*
 * Sends the broadcast address-set frame and treats a reply as success only when its first byte
 * echoes the function code.
 */
using System;

namespace Ptl.Device.Communication.Protocol.Broadcast
{
    /// <summary>
    /// 广播设置地址并等待应答；应答以同一功能码 05 开头时表示设备已取得地址。
    /// </summary>
    [Serializable]
    internal class BroadcastAddressReplyProtocol : BroadcastAddressProtocol, IBroadcastProtocol<bool>
    {
        public bool FromReceivedData(byte[] data)
        {
            // A null or empty reply yields false instead of throwing.
            return data != null && data.Length > 0 && data[0] == 0x05;
        }
    }
}
