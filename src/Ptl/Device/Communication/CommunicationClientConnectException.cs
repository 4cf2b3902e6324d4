/*
 * Signals that a connection could not be set up. ReadNfcTagCommand keeps such failures out of its
 * statistics.
 */
using System;

namespace Ptl.Device.Communication
{
    /// <summary>
    /// 通信客户端无法建立连接时引发的异常。
    /// </summary>
    [Serializable]
    public class CommunicationClientConnectException : Exception
    {
        public CommunicationClientConnectException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
