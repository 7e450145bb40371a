/*
 * Each value is the unit's step index: Bytes 0, KB 1, up to YB 8.
 */
namespace Jam.Text
{
    public enum ByteUnit
    {
        Bytes = 0,
        KB = 1,
        MB = 2,
        GB = 3,
        TB = 4,
        PB = 5,
        EB = 6,
        ZB = 7,
        YB = 8
    }
}
