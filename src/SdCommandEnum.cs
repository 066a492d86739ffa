/*
 * Names byte opcodes in ascending value order, ending at 0xFF, the largest byte value.
 * SetDigitalOutput and SetPwmOutput have the same values, 0xAF and 0xB0, as in UsbCommandEnum.
 */
namespace TormeNix.ncPod {
    internal enum SdCommandEnum : byte {
        NoOperation = 0x01,
        MoveLinearXYZ = 0x64,
        MoveLinearABC = 0x65,
        MoveAtVelocity = 0x69,
        Delay = 0x9F,
        SetUpProbeParameters = 0xAA,
        ProbeRelativeXYZ = 0xAB,
        ProbeRelativeABC = 0xAC,
        ProbeAbsoluteXYZ = 0xAD,
        ProbeAbsoluteABC = 0xAE,
        SetDigitalOutput = 0xAF,
        SetPwmOutput = 0xB0,
        WaitForHost = 0xB6,
        EndOfFile = 0xFF,
    }
}
