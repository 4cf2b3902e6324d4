/*
 * Holds a start and an end address, both 1 at first, and puts them at indexes 1 and 2 of a
 * seven-byte frame; received data is handed back unchanged.
 */
using Ptl.Device.Communication.Protocol.Unicast;

class AddressRangeProtocol : IUnicastProtocol
{
    private byte _heartBeatLightTimes = 1;
    private byte _heartBeatSoundTimes = 1;
    
    public byte GetStartAddress()
    {
        return _heartBeatLightTimes;
    }
    
    public void SetStartAddress(byte e)
    {
        // Values outside 1 to 32 are ignored, and the previous start is kept.
        if (e > 0 && e < 33)
        {
            _heartBeatLightTimes = e;
        }
    }
    
    public byte GetEndAddress()
    {
        return _heartBeatSoundTimes;
    }
    
    public void SetEndAddress(byte e)
    {
        // The end is accepted only while start plus end stays below 34, so with start 10 ends up
        // to 23 pass. The check uses the current start, so set the start first.
        if (_heartBeatLightTimes + e > 0 && _heartBeatLightTimes + e < 34)
        {
            _heartBeatSoundTimes = e;
        }
    }
    
    public byte[] ToSendData()
    {
        return new byte[]
            {
                16,
                GetStartAddress(),
                GetEndAddress(),
                0,0,
                11,
                0
            };
    }
    
    public object ParseReceivedData(byte[] e)
    {
        return e;
    }
}
