/*
 * Byte modes where zero, the default, is Disabled, followed by open then closed.
 */
namespace TormeNix.ncPod
{
    public enum EmergencyStopPinModeEnum : byte
    {
        Disabled = 0x00,
        NormallyOpen = 0x01,
        NormallyClosed = 0x02
    }
}
