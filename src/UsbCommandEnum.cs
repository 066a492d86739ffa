/*
 * Names byte-valued command codes. Each has an explicit value, so a cast gives the number shown
 * rather than a value based on position.
 */
namespace TormeNix.ncPod
{
    public enum UsbCommandEnum : byte
    {
        /// <summary>
        /// Members are listed in ascending value order, which makes a free code or a clash easy to
        /// spot when adding one.
        /// </summary>
        BlockWritePrepare = 0x01,
        StartApplicationMode = 0x04,
        StartLoaderMode = 0x06,
        /// <summary>
        /// WriteSafetyBlock and SetStandardMode share 0x0A, and WriteUserBlock and StartDripFeed
        /// share 0x0B. Casting either byte gives one value whose ToString may print either name, so
        /// compare numbers, not names.
        /// </summary>
        WriteSafetyBlock = 0x0A,
        SetStandardMode = 0x0A,
        WriteUserBlock = 0x0B,
        StartDripFeed = 0x0B,
        SdStartStore = 0x0C,
        SdStopStore = 0x0D,
        SdRun = 0x0E,
        SdLatchCard = 0x16,
        ResetEmergencyStopPinLatch = 0x17,
        SetSimulationMode = 0x19,
        SetStatusMode = 0x1A,
        SetSimulatedInput = 0x23,
        SetPauseContinueAcceleration = 0x3E,
        SetIndependentAcceleration = 0x3F,
        MoveLinearAbsolute = 0x65,
        MoveLinearRelative = 0x6a,
        MoveLinearJogRelative = 0x6B,
        FollowTerrain = 0x6E,
        SdReadBlock = 0x82,
        EnableCycleStartPin = 0x8C,
        Continue = 0x97,
        Pause = 0x98,
        SdPause = 0x99,
        SetFeedRateOverride = 0x9A,
        SetInterpolationPeriod = 0x9B,
        SdContinue = 0x9C,
        ImmediateContinue = 0x9D,
        ContinueFromSdWait = 0x9E,
        SetCoordinates = 0xA0,
        ImmediatePause = 0xA1,
        MoveProbeRelative = 0xA2,
        MoveProbeAbsolute = 0xA3,
        MoveToHomeInterpolated = 0xA6,
        SetHomeSwitchPolarity = 0xA8,
        SetDigitalOutput = 0xAF,
        SetPwmOutput = 0xB0,
        EmergencyStop = 0xC8,
        MoveStop = 0xC9,
        EnableEmergencyStopSwitch = 0xCD,
        DisableEmergencyStopSwitch = 0xCE,
        ReadSafetyBlock = 0xF9,
        ReadUserBlock = 0xFA
    }
}
