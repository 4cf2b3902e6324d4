/*
 * Plain colors take values 0 to 7, and the Text flag 16 sits in a separate bit above them.
 */
namespace Ptl.Device.Communication.Command
{
    public enum F1OkColorAfterPress
    {
        Off = 0,
        Red = 1,
        Green = 2,
        Blue = 3,
        Yellow = 4,
        Magenta = 5,
        Cyan = 6,
        White = 7,
        Text = 16,
        /// <summary>
        /// Each combined value ORs Text with a color, e.g. TextAndRed is 16 | 1 = 17 and
        /// TextAndWhite is 16 | 7 = 23.
        /// </summary>
        TextAndRed = Text | Red,
        TextAndGreen = Text | Green,
        TextAndBlue = Text | Blue,
        TextAndYellow = Text | Yellow,
        TextAndMagenta = Text | Magenta,
        TextAndCyan = Text | Cyan,
        TextAndWhite = Text | White,
    }
}
