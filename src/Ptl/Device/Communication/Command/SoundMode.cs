/*
 * Sound modes; only Silent, valued 0, is defined.
 */
namespace Ptl.Device.Communication.Command
{
    public enum SoundMode
    {
        Silent = 0,
    }
}
