/*
 * Holds the enter and leave sensitivities that the F9 setting packs into the high and low bytes.
 */
using System;

namespace Ptl.Device.Communication.Command
{
    /// <summary>
    /// F9 红外感应时间灵敏度：进入和离开各一个字节。
    /// </summary>
    [Serializable]
    public class F9InfraredTimeSensitivities
    {
        public byte EnterSensitivity { get; set; }

        public byte LeaveSensitivity { get; set; }
    }
}
