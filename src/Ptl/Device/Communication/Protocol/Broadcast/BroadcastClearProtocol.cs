/*
 * Reuses StatusProtocol's frame unchanged and sends it to every device at once.
 */
using System;
using StatusProtocols;

namespace Ptl.Device.Communication.Protocol.Broadcast
{
    /// <summary>
    /// 广播清除显示，与单播清除同一帧：10 00 00 00 00 0A 00。
    /// </summary>
    [Serializable]
    internal class BroadcastClearProtocol : IBroadcastProtocol
    {
        public byte[] ToSendData()
        {
            return new StatusProtocol().ToSendData();
        }
    }
}
