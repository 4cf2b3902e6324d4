/*
 * Collects H424 display settings and a list of items, then writes them into a frame sized for the
 * device's maximum item count. ToSendData checks the device type, then that the list is not empty,
 * is no longer than the maximum and holds no nulls, and it throws on the first check that fails.
 * The header bytes carry the light mode, a packed mode value and item count, and the timeout, and
 * each item follows as five bytes.
 */
using System;
using Ptl.Device;
using Ptl.Device.Communication.Protocol.Unicast;
using Ptl.Device.Communication.Command;
using System.Collections.ObjectModel;

[Serializable]
class Display900UProtocol : IUnicastProtocol
{
    private Ptl900UType _type;
    
    public Ptl900UType GetDeviceType()
    {
        return _type;
    }
    
    public void SetDeviceType(Ptl900UType e)
    {
        _type = e;
    }
    
    private LightMode _lightMode = LightMode.Default;
    
    public LightMode GetLightMode()
    {
        return _lightMode;
    }
    
    public void SetLightMode(LightMode e)
    {
        // A null mode falls back to LightMode.Default, so ToSendData can always call ToByte on it.
        e = e ?? LightMode.Default;
        _lightMode = e;
    }
    
    private SoundMode _soundMode;
    
    public SoundMode GetSoundMode()
    {
        return _soundMode;
    }
    
    public void SetSoundMode(SoundMode e)
    {
        _soundMode = e;
    }
    
    private SurfaceBackground _surfaceBackground;
    
    public SurfaceBackground GetSurfaceBackground()
    {
        return _surfaceBackground;
    }
    
    public void SetSurfaceBackground(SurfaceBackground e)
    {
        _surfaceBackground = e;
    }
    
    private byte _breathFrequency;
    
    public byte GetDisplayModeValue()
    {
        return _breathFrequency;
    }
    
    public void SetDisplayModeValue(byte e)
    {
        _breathFrequency = e;
    }
    
    private byte _brightness;
    
    public byte GetTimeout()
    {
        return _brightness;
    }
    
    public void SetTimeout(byte e)
    {
        _brightness = e;
    }
    
    private readonly Collection<Display900UItem> _items = new Collection<Display900UItem>();
    
    public Collection<Display900UItem> GetDisplayItems()
    {
        return _items;
    }
    
    public byte[] ToSendData()
    {
        //PGA-H424
        if (GetDeviceType() != Ptl900UType.H424)
        {
            throw new Exception("The protocol is only for PGA-H424");
        }
        if (GetDisplayItems().Count == 0)
        {
            throw new InvalidOperationException(Ptl.Device.Properties.Resources.Display900UItemsCanNotBeEmpty);
        }
        if (GetDisplayItems().Count > Ptl900U.MaxDeviceStoredItemsCount)
        {
            throw new InvalidOperationException(Ptl.Device.Properties.Resources.Display900UItemsCountCanNotBiggerThanMaxDeviceStoredItemsCount);
        }
        foreach (var item in GetDisplayItems())
        {
            if (item == null)
            {
                throw new InvalidOperationException(Ptl.Device.Properties.Resources.Display900UItemCanNotBeNull);
            }
        } 
       
        // The buffer always has room for the maximum item count, and slots past the real items
        // stay zero.
        byte[] src = new byte[10 + 5 * Ptl900U.MaxDeviceStoredItemsCount];

        src[0] = 16;
        src[1] = 0;
        src[2] = 0;
        src[3] = 0;
        src[4] = 0;
        src[5] = 11;
        src[6] = 3;
        src[7] = GetLightMode().ToByte();
        // The mode value goes in the high four bits and the count in the low four, so value 2 with
        // 3 items gives 35.
        src[8] = (byte)(GetDisplayModeValue() * 16 + GetDisplayItems().Count);
        src[9] = GetTimeout();
        int index = 10;
        for (int i = 0; i < GetDisplayItems().Count; i++)
        {
            Display900UItem item = GetDisplayItems()[i];
            // Each item takes five bytes: the sub-location, then the count bytes in reverse
            // BitConverter order, which on a little-endian host puts the most significant byte
            // first.
            src[index++] = item.SubLocation;
            byte[] countBytes = BitConverter.GetBytes(item.BigCount);
            src[index++] = countBytes[3];
            src[index++] = countBytes[2];
            src[index++] = countBytes[1];
            src[index++] = countBytes[0];
        }
        return src;
    }
}
