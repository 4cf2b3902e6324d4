using Ptl.Device;
using Ptl.Device.Communication.Protocol.Unicast;
using System;

/// <summary>
/// Packs four statuses into one byte, one bit each, and expects a 7-byte reply.
/// </summary>
class MtcStatusProtocol : IUnicastProtocol<MTCGetRunStatusResult>
{
    private MTCStatus _4Status;
    private MTCStatus _3Status;
    private MTCStatus _2Status;
    private MTCStatus _1Status;

    public MTCGetRunStatusResult FromReceivedData(byte[] e)
    {
        MTCGetRunStatusResult m = null;
        if (e != null && e.Length == 7)
        {
            m = new MTCGetRunStatusResult(e);
        }
        return m;
    }
    
    public MTCStatus GetFirstStatus()
    {
        return _4Status;
    }
    
    public void SetFirstStatus(MTCStatus e)
    {
        _4Status = e;
    }
    
    public MTCStatus GetSecondStatus()
    {
        return _3Status;
    }
    
    public void SetSecondStatus(MTCStatus e)
    {
        _3Status = e;
    }
    
    public MTCStatus GetThirdStatus()
    {
        return _2Status;
    }
    
    public void SetThirdStatus(MTCStatus e)
    {
        _2Status = e;
    }
    
    public MTCStatus GetFourthStatus()
    {
        return _1Status;
    }
    
    public void SetFourthStatus(MTCStatus e)
    {
        _1Status = e;
    }
    
    public byte[] ToSendData()
    {
        // The fourth status becomes the most significant bit; e.g. only the first status Push
        // gives "0001", which is 1.
        string s = string.Format("{0}{1}{2}{3}", Get(GetFourthStatus()), Get(GetThirdStatus()), Get(GetSecondStatus()), Get(GetFirstStatus()));
        byte b = Convert.ToByte(s, 2);

        return new byte[] 
        {
            16,
            1,
            b,
            0,
            80,
            0,
            0
        };
    }
    
    /// <summary>
    /// Only Push sets a bit; None, Back and any other value give 0.
    /// </summary>
    private string Get(MTCStatus e)
    {
        switch (e)
        {
            case MTCStatus.None:
                return "0";
            case MTCStatus.Push:
                return "1";
            case MTCStatus.Back:
                return "0";
            default:
                return "0";
        }
    }

}
