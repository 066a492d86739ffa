/*
 * Disabled is zero; NormallyClosed is 1 and NormallyOpen 2, the reverse of
 * EmergencyStopPinModeEnum.
 */
namespace TormeNix.ncPod
{
    public enum ProbePolarity : byte
    {
        Disabled        = 0x00,
        NormallyClosed  = 0x01,
        NormallyOpen    = 0x02,
    }
}
