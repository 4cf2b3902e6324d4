/*
 * Layouts for 900U display commands: the first three count 0 to 2, while the task layouts step by
 * 0x10.
 */
namespace Ptl.Device.Communication.Command
{
    public enum F4Display900UCommandType
    {
        Task = 0x00,
        Text = 0x01,
        ExtendedCount = 0x02,
        SingleTaskVertical = 0x10,
        DoubleTaskHorizontal = 0x20,
        DoubleTaskVertical = 0x30,
    }
}
