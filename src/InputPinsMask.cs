/*
 * A flags byte over input pins using bits 2 to 7; bits 0 and 1 have no name.
 */
using System;

namespace TormeNix.ncPod
{
    [Flags]
    public enum InputPinsMask : byte
    {
        Pause = 4,
        EmergencyStop = 8,
        Probe = 16,
        CycleStart = 32,
        Auxiliary1 = 64,
        Auxiliary2 = 128,
    }
}
