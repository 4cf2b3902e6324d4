/*
 * Sends a fixed five-byte request and turns a reply into a BatteryPowerResult only when it is
 * exactly six bytes long, returning null otherwise.
 */
using Ptl.Device;
using Ptl.Device.Communication.Protocol.Unicast;

class BatteryPowerProtocol : IUnicastProtocol<BatteryPowerResult>
{
    public BatteryPowerResult FromReceivedData(byte[] e)
    {
        BatteryPowerResult result = null;
        if (e.Length == 6)
        {
            result = new BatteryPowerResult(e);
        }
        return result;
    }
    
    public byte[] ToSendData()
    {
        return new byte[]
            {
                3,
                0,0,0,
                13
            };
    }
}
