/*
 * Positions run clockwise from Top at 2 to TopLeft at 9, with Center at 1 and None at 0; QRCode at
 * 10 follows as a separate case.
 */
namespace Ptl.Device.Communication.Command
{
    public enum Direction
    {
        None = 0,
        Center = 1,
        Top = 2,
        TopRight = 3,
        Right = 4,
        BottomRight = 5,
        Bottom = 6,
        BottomLeft = 7,
        Left = 8,
        TopLeft = 9,
        QRCode = 10,
    }
}
