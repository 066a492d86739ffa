/*
 * A Flags set of thirteen single-bit status values in a ushort, using bits 0 to 12 and leaving the
 * top three unnamed. Values combine with OR and are tested with AND.
 */
using System;

namespace TormeNix.ncPod
{
    [Flags]
    public enum StatusFlagsEnum : ushort
    {
        PoweredOn = 1,
        SdCardNotPresent = 2,
        SdCardNotLatched = 4,
        EmergencyStopSwitchHit = 8,
        ProbeHit = 16,
        Paused = 32,
        Waiting = 64,
        ImmediateMotionInProgress = 128,
        MotionInProgress = 256,
        Scanning = 512,
        USB_1_1 = 1024,
        SdPaused = 2048,
        ImmediatePaused = 4096,
    }
}
