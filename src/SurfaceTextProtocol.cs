/*
 * Encodes the stored text with Ptl900U.SurfaceTextEncoding, caps it at 200 bytes and places it
 * after a seven-byte header whose length byte counts the text plus one.
 */
using System;
using Ptl.Device;
using Ptl.Device.Communication.Protocol.Unicast;

[Serializable]
class SurfaceTextProtocol : IUnicastProtocol
{
    private string _text = string.Empty;
    
    public string GetText()
    {
        return _text;
    }

    public void SetText(string e)
    {
        _text = e;
    }

    public byte[] ToSendData()
    {
        byte[] textBytes = Ptl900U.SurfaceTextEncoding.GetBytes(_text);
        byte[] textSrc = new byte[0];
        // Longer encodings keep only their first 200 bytes, so the length byte never exceeds 201
        // and fits in a byte.
        if (textBytes.Length > 200)
        {
            textSrc = new byte[200];
            Array.Copy(textBytes, 0, textSrc, 0, 200);
        }
        else
        {
            textSrc = textBytes;
        }

        // A text that encodes to 2 bytes gives length 3 and a nine-byte frame.
        int length = textSrc.Length + 1;

        byte[] src = new byte[7 + textSrc.Length];
        src[0] = 16;
        src[1] = 0;
        src[2] = 0;
        src[3] = 0;
        src[4] = 1;
        src[5] = (byte)length;
        src[6] = 5;
        Array.Copy(textSrc, 0, src, 7, textSrc.Length);
        return src;
    }

}
