/*
 * Chooses what a display-all-text command shows: the address at 0, or one of the settings F1 to
 * F9, each valued 10000 plus its digit, e.g. F3 is 10003.
 */
namespace Ptl.Device.Communication.Command
{
    public enum DisplayAllTextType
    {
        Address = 0,
        F1OkColorAfterPress = 10001,
        F2ProgressBarTimeSpan = 10002,
        F3FnLongPressResult = 10003,
        F4Display900UCommandType = 10004,
        F5OkColorAfterPress = 10005,
        F6TouchSensitivity = 10006,
        F7InfraredDistanceSensitivity = 10007,
        F8OkUsability = 10008,
        F9InfraredTimeSensitivities = 10009,
    }
}
