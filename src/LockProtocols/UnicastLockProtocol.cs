/*
 * Builds the fixed five-byte frame that writes the current LockStatus to a device's key-lock
 * register.
 */
namespace LockProtocols
{
    using System;
    using Ptl.Device.Communication.Command;
    using Ptl.Device.Communication.Protocol.Unicast;

    /// <summary>
    /// 锁定或解锁设备按键：06 00 20 00 status。
    /// </summary>
    [Serializable]
    internal class UnicastLockProtocol : IUnicastProtocol
    {
        private LockStatus lockStatus = LockStatus.Not;

        public LockStatus GetLockStatus()
        {
            return this.lockStatus;
        }

        public void SetLockStatus(LockStatus value)
        {
            this.lockStatus = value;
        }

        public byte[] ToSendData()
        {
            // The enum value becomes the final byte. The default, LockStatus.Not, is what gets
            // sent if SetLockStatus is never called.
            return new byte[] { 0x06, 0x00, 0x20, 0x00, (byte)this.lockStatus };
        }
    }
}
