/*
 * Tera sensor types T1 to T10, valued 1 to 10, so 0 is unnamed.
 */
namespace Ptl.Device
{
    public enum PtlTeraSensorType
    {
        T1 = 1,
        T2 = 2,
        T3 = 3,
        T4 = 4,
        T5 = 5,
        T6 = 6,
        T7 = 7,
        T8 = 8,
        T9 = 9,
        T10 = 10
    }
}
