/*
 * For each Pab name the value is 10 × (a + b) + a + 1, e.g. P23 gives 10 × 5 + 3 = 53. P0 is 0,
 * and H424 and the S types sit apart at 101 and 201 to 205.
 */
namespace Ptl.Device
{
    public enum Ptl900UType
    {
        P0 = 0,
        P01 = 11,
        P02 = 21,
        P03 = 31,
        P04 = 41,
        P05 = 51,
        P06 = 61,
        P11 = 22,
        P12 = 32,
        P13 = 42,
        P14 = 52,
        P15 = 62,
        P21 = 33,
        P22 = 43,
        P23 = 53,
        P24 = 63,
        P25 = 73,
        P31 = 44,
        P32 = 54,
        P33 = 64,
        P34 = 74,
        P35 = 84,
        H424 = 101,
        S1 = 201,
        S2 = 202,
        S3 = 203,
        S26 = 204,
        S36 = 205,
    }
}
