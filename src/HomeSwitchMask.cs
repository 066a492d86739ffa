/*
 * A flags byte with one bit per axis, X in bit 0 through C in bit 5.
 */
using System;

namespace TormeNix.ncPod
{
    [Flags]
    public enum HomeSwitchMask : byte
    {
        X = 0x01,
        Y = 0x02,
        Z = 0x04,
        A = 0x08,
        B = 0x10,
        C = 0x20,
    }
}
