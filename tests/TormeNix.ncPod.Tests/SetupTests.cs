/*
 * Runs each setup command on a connected simulated Device. Each test checks the line logged for
 * the USB send, or the positions, outputs and status pins that result. The last test turns on
 * simulation mode and homes X, with the home callback zeroing X. A finally block then turns
 * simulation back off.
 */
using System;
using TormeNix.ncPod;
using Xunit;

namespace TormeNix.ncPod.Tests
{
    public class SetupTests
    {
        public SetupTests()
        {
            Device.Connect();
        }

        [Fact]
        public void SetupCommandsSendTheirScaledSettings()
        {
            new SetAcceleration { GeneralAccelerationInStepsPerSecondPerSecond = 2289000, JogAccelerationInStepsPerSecondPerSecond = 22890 }.run();
            // Both accelerations are divided by the same 2289: 2289000 gives 1000 and 22890 gives
            // 10.
            Assert.Contains("SetIndependentAcceleration 1000 0 0 0 0 0 vel 0 loc 10 ", Device.LogLine("USB Send SetIndependentAcceleration"));
            new SetCycleStartPinFeatures { PinEnabled = true, Repeat = true }.run();
            Assert.Contains("EnableCycleStartPin 1 1 0", Device.LogLine("USB Send EnableCycleStartPin"));
            new SetEmergencyStopPinFeatures { Mode = EmergencyStopPinModeEnum.NormallyOpen }.run();
            Assert.Contains("EnableEmergencyStopSwitch 1 0", Device.LogLine("USB Send EnableEmergencyStopSwitch"));
            // With no Mode set, the command sends a disable instead of an enable.
            new SetEmergencyStopPinFeatures().run();
            Assert.NotNull(Device.LogLine("USB Send DisableEmergencyStopSwitch"));
            new SetFeedRateOverride { PercentFrom25To100 = 50 }.run();
            Assert.Contains("vel 33 ", Device.LogLine("USB Send SetFeedRateOverride"));
            new SetHomeSwitchPolarity { NormalState = SwitchState.Closed }.run();
            Assert.Contains("loc 0 ", Device.LogLine("USB Send SetHomeSwitchPolarity"));
            new SetPauseContinueTime { TimeInUnitsOf100Milliseconds = 5 }.run();
            Assert.Contains("vel 5 ", Device.LogLine("USB Send SetPauseContinueAcceleration"));
            new SetPulseWidthModulationDutyCycle { DutyCycleInPercent = 75 }.run();
            Assert.Contains("loc 75 ", Device.LogLine("USB Send SetPwmOutput"));
        }

        [Fact]
        public void FeedRateOverrideRefusesPercentagesOutside25To100()
        {
            SetFeedRateOverride feedRate = new SetFeedRateOverride();
            Assert.Throws<ArgumentOutOfRangeException>(() => feedRate.PercentFrom25To100 = 24);
            Assert.Throws<ArgumentOutOfRangeException>(() => feedRate.PercentFrom25To100 = 101);
            // Both rejected sets leave the value unchanged, so the default stays 25.
            Assert.Equal(25, feedRate.PercentFrom25To100);
        }

        [Fact]
        public void SetCoordinatesChangesOnlyTheMaskedAxes()
        {
            // Mask 5 is binary 101, which selects X and Z. AxisY = 7 is ignored and Y reads 0.
            new SetCoordinates { AxisX = 500, AxisY = 7, AxisZ = -20, Mask = 5 }.run();
            Assert.Equal(new[] { 500, 0, -20 }, new[] { Device.Positions[0], Device.Positions[1], Device.Positions[2] });
            SetCoordinates again = new SetCoordinates { AxisX = 1, Mask = 1 };
            again.run();
            // PreviousAxes holds the positions from before this run, here the X = 500 set above.
            Assert.Equal(500, again.PreviousAxes[0]);
            Assert.Equal(1, Device.Positions[0]);
        }

        [Fact]
        public void SetOutputPinsSetsOnlyTheMaskedOutputs()
        {
            // Bits 0 and 6 are both masked and set, yet outio shows only 0x40.
            new SetOutputPins { Mask = 0x41, Pins = 0x41 }.run();
            Assert.Equal(0x40, ncPod.Status.outio);
            new SetOutputPins { Mask = 0x10, Pins = 0x10 }.run();
            SetOutputPins clear = new SetOutputPins { Mask = 0x40 };
            // SetPinsAsMasked(false) is expected to clear the masked bit 0x40 and leave the
            // earlier 0x10 set.
            clear.SetPinsAsMasked(false);
            clear.run();
            Assert.Equal(0x10, ncPod.Status.outio);
        }

        [Fact]
        public void SimulatedInputsAndCycleStartPin()
        {
            // 0x14 selects bits 2 and 4, and 0x04 drives only bit 2. Afterwards pause reads on and
            // probe reads off.
            new SetSimulatedInput { InputMask = 0x14, InputPins = 0x04 }.run();
            Assert.True(ncPod.Status.IsPausePinOn);
            Assert.False(ncPod.Status.IsProbePinOn);
            new SimulateCycleStartPin().run();
            Assert.Contains("SetSimulatedInput 32 32 0 0", Device.LogLine("USB Send SetSimulatedInput 32 32"));
            // The simulated cycle start sends 32 (0x20) masked and set, yet the pin then reads
            // off, while pause stays on.
            Assert.False(ncPod.Status.IsCycleStartPinOn);
            Assert.True(ncPod.Status.IsPausePinOn);
        }

        [Fact]
        public void SimulationModeStopsAHomeMoveAtTheDefinedSwitch()
        {
            new SetSimulationMode { SimulationEnabled = true }.run();
            try
            {
                new SetCoordinates { AxisX = 800, Mask = 1 }.run();
                int? homedAt = null;
                new HomeUsingMachineDefinition { AxisX = DirectionOrNotUsedEnum.Negative, PercentOfMaxVelocity = 100, IsPartOfRunAndThen = true }
                    .runAndThen(delegate { homedAt = Device.Positions[0]; new SetCoordinates { Mask = 1, IsPartOfRunAndThen = true }.run(); });
                // The wait also ends if the connection drops, so a failed home cannot hang the
                // test; the next assert then reports the failure.
                Device.WaitUntil(() => homedAt.HasValue || !ncPod.IsConnected);
                Assert.True(ncPod.IsConnected);
                Assert.True(ncPod.Status.IsXHomeSwitchOn);
                // Homing runs negative from X = 800, so it must stop at or below 0, and no lower
                // than -20000.
                Assert.InRange(homedAt.Value, -20000, 0);
                Assert.Equal(0, Device.Positions[0]);
            }
            finally
            {
                // This checks the connection first because the home may have ended in a
                // disconnect.
                if (ncPod.IsConnected) new SetSimulationMode().run();
            }
        }
    }
}
