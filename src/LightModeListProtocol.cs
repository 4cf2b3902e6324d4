/*
 * Writes a list of light modes into a frame with a two-byte slot per light, along with a channel
 * byte at index 2.
 */
using Ptl.Device.Communication.Command;
using Ptl.Device.Communication.Protocol.Unicast;
using System;
using System.Collections.Generic;

[Serializable]
class LightModeListProtocol : IUnicastProtocol
{
    private List<LightMode> _modeList = new List<LightMode>();
    
    public List<LightMode> GetLightModes()
    {
        return _modeList;
    }
    
    public void SetLightModes(List<LightMode> e)
    {
        // A null list is ignored and the old one kept, while a non-null list is stored by
        // reference, so later edits by the caller change what is sent.
        if (e != null)
        {
            _modeList = e;
        }
    }

    private byte _moduleAddress;
    
    public byte GetChannel()
    {
        return _moduleAddress;
    }

    public void SetChannel(byte e)
    {
        _moduleAddress = e;
    }
        
    public byte[] ToSendData()
    {
        int lightsCount = GetLightModes().Count;
        int lightsLength = lightsCount * 2;
        byte[] src = new byte[6 + lightsLength];
        src[0] = 16;
        src[2] = GetChannel();
        src[4] = (byte)lightsCount;
        src[5] = (byte)lightsLength;
        // Mode bytes land at 7, 9, 11 and so on, with byte 6 and the byte after each mode left
        // zero, and the last mode fills the final byte of the 6 + 2n array.
        int index = 7;
        foreach (LightMode mode in GetLightModes())
        {
            src[index] = mode.ToByte();
            index += 2;
        }
        return src;
    }

}
