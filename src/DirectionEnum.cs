/*
 * Two byte values with Positive at zero, so a default value is Positive.
 */
namespace TormeNix.ncPod {
    public enum DirectionEnum : byte {
        Positive = 0x00,
        Negative = 0x01,
    }
}
