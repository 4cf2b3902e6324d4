/*
 * Holds four MTCStatus values and packs them into one bit field at index 2 of a seven-byte frame.
 * Replies of exactly seven bytes become an MTCGetRunStatusResult, and others give null.
 */
using Ptl.Device;
using Ptl.Device.Communication.Protocol.Unicast;
using System;

class MtcStatusProtocol : IUnicastProtocol<MTCGetRunStatusResult>
{
    private MTCStatus _firstStatus;
    private MTCStatus _secondStatus;
    private MTCStatus _thirdStatus;
    private MTCStatus _fourthStatus;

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
        return _firstStatus;
    }
    
    public void SetFirstStatus(MTCStatus e)
    {
        _firstStatus = e;
    }
    
    public MTCStatus GetSecondStatus()
    {
        return _secondStatus;
    }
    
    public void SetSecondStatus(MTCStatus e)
    {
        _secondStatus = e;
    }
    
    public MTCStatus GetThirdStatus()
    {
        return _thirdStatus;
    }
    
    public void SetThirdStatus(MTCStatus e)
    {
        _thirdStatus = e;
    }
    
    public MTCStatus GetFourthStatus()
    {
        return _fourthStatus;
    }
    
    public void SetFourthStatus(MTCStatus e)
    {
        _fourthStatus = e;
    }
    
    public byte[] ToSendData()
    {
        // The fourth status is written first, so it becomes the highest of the four bits and the
        // first status the lowest; with first and third set to Push the string is 0101, which is
        // 5.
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
    /// Maps Push to "1" and every other value, including None, Back and any unnamed value, to "0".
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
