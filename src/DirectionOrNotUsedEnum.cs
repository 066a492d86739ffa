/*
 * Zero here is NotUsed, which shifts Positive and Negative up by one.
 */
namespace TormeNix.ncPod
{
    public enum DirectionOrNotUsedEnum : byte
    {
        NotUsed = 0x00,
        Positive = 0x01,
        Negative = 0x02,
    }
}
