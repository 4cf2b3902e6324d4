/*
 * Offers the same choices as the with-display form but in the low range: colors 0 to 7 and
 * DifferentFromTheLatest at 8.
 */
namespace Ptl.Device.Communication.Command
{
    public enum F5OkColorWithoutDisplay
    {
        Off = 0,
        Red = 1,
        Green = 2,
        Blue = 3,
        Yellow = 4,
        Magenta = 5,
        Cyan = 6,
        White = 7,
        DifferentFromTheLatest = 8,
    }
}
