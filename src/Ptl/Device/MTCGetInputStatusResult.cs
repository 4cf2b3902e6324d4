/*
 * Decodes the third byte of a device reply into four two-bit input statuses, lowest bits first;
 * data must hold at least three bytes.
 */
using System;
using System.Collections.Generic;

namespace Ptl.Device
{
    public class MTCGetInputStatusResult
    {
        public List<MTCInputStatus> States = new List<MTCInputStatus>();
        public MTCGetInputStatusResult(byte[] data)
        {
            string binary = Convert.ToString(data[2], 2);
            // PadLeft restores the leading zeros that Convert.ToString drops, keeping all eight
            // bit positions. For example, 0x1B gives "00011011", so States becomes Error,
            // BackOver, PushOver, None.
            binary = binary.PadLeft(8, '0');
            States.Add(StatusStr2Int(binary.Substring(6, 2)));
            States.Add(StatusStr2Int(binary.Substring(4, 2)));
            States.Add(StatusStr2Int(binary.Substring(2, 2)));
            States.Add(StatusStr2Int(binary.Substring(0, 2)));
        }

        MTCInputStatus StatusStr2Int(string str)
        {
            switch (str)
            {
                case "00":
                    return MTCInputStatus.None;
                case "10":
                    return MTCInputStatus.BackOver;
                case "01":
                    return MTCInputStatus.PushOver;
                case "11":
                    return MTCInputStatus.Error;
                default:
                    return MTCInputStatus.None;
            }
        }
    }
}
