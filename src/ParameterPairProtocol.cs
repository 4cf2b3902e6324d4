/*
 * Builds an eight-byte frame that puts the first value at index 2 and the second at index 4, with
 * the other bytes fixed.
 */
using System;
using Ptl.Device.Communication.Protocol.Unicast;

[Serializable]
class ParameterPairProtocol : IUnicastProtocol
{
    private byte _address;
    
    public byte GetFirstValue()
    {
        return _address;
    }
    
    public void SetFirstValue(byte e)
    {
        _address = e;
    }
    
    private byte _port;
    
    public byte GetSecondValue()
    {
        return _port;
    }
    
    public void SetSecondValue(byte e)
    {
        _port = e;
    }
    
    public byte[] ToSendData()
    {
        // Each call reads the current values into a new array, so setters called afterwards do not
        // change an array already returned.
        return new byte[]
            {
                15,
                0,
                GetFirstValue(),
                0,
                GetSecondValue(),
                2,
                0,
                255
            }; 
    }
}
