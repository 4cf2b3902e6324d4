/*
 * Writes per-light modes and quantities after a seven-byte header, five bytes per light, for a
 * light count that starts at 20. Callers fill both collections through their getters, and each
 * must hold at least the light count in entries, or the indexer throws in ToSendData.
 */
using System;
using System.Collections.ObjectModel;
using Ptl.Device;
using Ptl.Device.Communication.Command;
using Ptl.Device.Communication.Protocol.Unicast;

[Serializable]
class LightCommandProtocol : IUnicastProtocol
{
    private readonly Collection<LightMode> _subLocationLightStatuses = new Collection<LightMode>();
    
    public Collection<LightMode> GetLightModes()
    {
        return _subLocationLightStatuses;
    }
    
    private readonly Collection<int> _subLocationDisplayNumbers = new Collection<int>();
    
    public Collection<int> GetDurations()
    {
        return _subLocationDisplayNumbers;
    }
    
    private int _subLocationCount = 20;
    
    public int GetLightCount()
    {
        return _subLocationCount;
    }
    
    public void SetLightCount(int e)
    {
        // Counts are clamped to the range 0 through PtlPickBar.MaxLightsCount rather than
        // rejected.
        if (e < 0)
        {
            e = 0;
        }
        if (e > PtlPickBar.MaxLightsCount)
        {
            e = PtlPickBar.MaxLightsCount;
        }
        _subLocationCount = e;
    }
    
    public byte[] ToSendData()
    {
        byte[] src = new byte[7 + GetLightCount() * 5];
        src[0] = 16;
        src[1] = 0;
        src[2] = 0;
        src[3] = 0;
        src[4] = 32;
        // The length byte counts the byte at index 6 plus five bytes per light, so 20 lights give
        // 101.
        src[5] = (byte)(1 + GetLightCount() * 5);
        src[6] = 3;
        int index = 7;
        for (int i = 0; i < GetLightCount() && i < PtlPickBar.MaxLightsCount; i++)
        {
            src[index] = GetLightModes()[i].ToByte();
            index++;
            int executeQty = _subLocationDisplayNumbers[i];
            // Negative quantities are clamped to 0 before encoding.
            if (executeQty < 0)
            {
                executeQty = 0;
            }
            // Writing bytes 3 down to 0 sends the quantity most significant byte first on a
            // little-endian host, so 300 becomes 00 00 01 2C.
            byte[] quantities = BitConverter.GetBytes(executeQty);
            src[index] = quantities[3];
            index++;
            src[index] = quantities[2];
            index++;
            src[index] = quantities[1];
            index++;
            src[index] = quantities[0];
            index++;
        }
        return src;
    }
}
