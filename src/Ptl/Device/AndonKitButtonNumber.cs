/*
 * Numbers the Andon kit buttons One to Five as 1 to 5, with All set apart at 255.
 */
namespace Ptl.Device
{
    public enum AndonKitButtonNumber
    {
        One = 0x01,
        Two = 0x02,
        Three = 0x03,
        Four = 0x04,
        Five = 0x05,
        All = 255,
    }
}
