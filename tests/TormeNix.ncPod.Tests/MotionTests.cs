/*
 * Runs each motion command on the connected device and checks its state flags and final step
 * positions. The constructor reconnects before every test. Each test starts a move with run, then
 * waits for idle or polls positions, and SetSimulatedInput closes home switches or the probe input
 * while a move is running.
 */
using System;
using TormeNix.ncPod;
using Xunit;

namespace TormeNix.ncPod.Tests
{
    public class MotionTests
    {
        public MotionTests()
        {
            Device.Connect();
        }

        [Fact]
        public void MoveRunsRelativeAndAbsoluteMovesToTheirEnd()
        {
            Move move = new Move { Function = MoveFunctionEnum.Move, AxisX = 1000, AxisY = -400, StepsPerSecond = 20000 };
            // The text names each moving axis with its sign, and Z, left unset, is omitted.
            Assert.Equal("Move X+Y-", move.Text);
            move.run();
            Assert.True(ncPod.Status.IsImmediateMotionInProgress);
            Assert.False(move.IsReady);
            Device.WaitUntilIdle();
            move.run();
            Device.WaitUntilIdle();
            // Two relative moves of 1000 and -400 add up to 2000 and -800; MoveOrProbeIsAbsolute
            // then makes the values targets, so X ends at 1000 and Y at 0.
            Assert.Equal(new[] { 2000, -800, 0 }, new[] { Device.Positions[0], Device.Positions[1], Device.Positions[2] });

            move.MoveOrProbeIsAbsolute = true;
            move.AxisY = 0;
            move.run();
            Device.WaitUntilIdle();
            Assert.Equal(new[] { 1000, 0 }, new[] { Device.Positions[0], Device.Positions[1] });
        }

        [Fact]
        public void MoveRefusesAVelocityBelowOneStepPerSecond()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => new Move { StepsPerSecond = 0 });
            // A zero velocity is refused when it is set and also when a move runs without one.
            Assert.Throws<ArgumentOutOfRangeException>(() => new Move { Function = MoveFunctionEnum.Move, AxisX = 10 }.run());
        }

        [Fact]
        public void MomentaryJogRunsUntilStopped()
        {
            // A Move with no Function set is momentary, so it runs until stop and must then stay
            // where it stopped.
            Move jog = new Move { AxisZ = 100000, StepsPerSecond = 20000 };
            Assert.True(jog.IsMomentary);
            jog.run();
            Assert.True(ncPod.IsMomentaryCommandRunning);
            Device.Wait(150);
            jog.stop();
            Assert.False(ncPod.IsMomentaryCommandRunning);
            Assert.True(ncPod.Status.IsIdle);
            int stoppedAt = Device.Positions[2];
            Assert.InRange(stoppedAt, 1000, 90000);
            Device.Wait(150);
            Assert.Equal(stoppedAt, Device.Positions[2]);
        }

        [Fact]
        public void HomeMoveStopsEachAxisAtItsSwitch()
        {
            new Move { Function = MoveFunctionEnum.Home, AxisX = -100000, AxisY = -100000, StepsPerSecond = 20000 }.run();
            Device.Wait(100);
            // Closing the X home switch stops only X: Y is still moving 100 ms later, and because
            // Y runs longer in the same negative direction it ends further out.
            new SetSimulatedInput { HomeMask = 1, HomePins = 1 }.run();
            int xStoppedAt = Device.Positions[0];
            Device.Wait(100);
            Assert.True(ncPod.Status.IsMotionInProgress);
            Assert.Equal(xStoppedAt, Device.Positions[0]);
            new SetSimulatedInput { HomeMask = 2, HomePins = 2 }.run();
            Device.WaitUntilIdle();
            Assert.True(Device.Positions[1] < xStoppedAt);
        }

        [Fact]
        public void ProbeStopsWhenTheProbeInputCloses()
        {
            new Move { Function = MoveFunctionEnum.Probe, AxisZ = -100000, StepsPerSecond = 20000 }.run();
            Device.Wait(100);
            new SetSimulatedInput { InputMask = 0x10, InputPins = 0x10 }.run();
            Device.WaitUntilIdle();
            Assert.True(ncPod.Status.IsProbeHit);
            Assert.InRange(Device.Positions[2], -90000, -1000);
        }

        [Fact]
        public void MoveUsingMachineDefinitionMovesByItsDistance()
        {
            MoveUsingMachineDefinition move = new MoveUsingMachineDefinition { Axis = AxisEnum.Y, DistanceInMm = 1 };
            Assert.Equal("Move Y+", move.Text);
            move.run();
            Device.WaitUntilIdle();
            move.run();
            Device.WaitUntilIdle();
            // 1 mm on the default Y axis is expected to be 1574 whole steps, so two relative moves
            // end at 3148.
            Assert.Equal(2 * 1574, Device.Positions[1]);
        }

        [Fact]
        public void JogUsingMachineDefinitionRunsUntilStopped()
        {
            JogUsingMachineDefinition jog = new JogUsingMachineDefinition { Axis = AxisEnum.X, Direction = DirectionEnum.Negative };
            jog.run();
            Assert.True(ncPod.IsMomentaryCommandRunning);
            Device.Wait(150);
            Assert.True(ncPod.Status.IsMotionInProgress);
            jog.stop();
            Assert.True(ncPod.Status.IsIdle);
            // The lower bound allows up to twice the 157480-step axis length that DefinitionTests
            // asserts.
            Assert.InRange(Device.Positions[0], -2 * 157480 + 1, -100);
        }

        [Fact]
        public void HomeUsingMachineDefinitionHomesOnTheDefaultThreeAxisMachine()
        {
            HomeUsingMachineDefinition home = new HomeUsingMachineDefinition { AxisZ = DirectionOrNotUsedEnum.Positive, PercentOfMaxVelocity = 100 };
            Assert.Equal("Home Z+", home.Text);
            home.run();
            // The logged command carries 314960 on Z only, twice that axis length, with velocity
            // 9448 at 100 percent.
            Assert.Contains("MoveToHomeInterpolated 0 0 314960 0 0 0 vel 9448 loc 1", Device.LogLine("USB Send MoveToHomeInterpolated"));
            Device.Wait(100);
            new SetSimulatedInput { HomeMask = 4, HomePins = 4 }.run();
            Device.WaitUntilIdle();
            Assert.InRange(Device.Positions[2], 100, 314960);
        }

        [Fact]
        public void FollowTerrainSendsItsScaledVelocity()
        {
            new FollowTerrain { MaximumZInSteps = 3000, MinimumZInSteps = -500, VelocityInStepsPerSecond = 7500 }.run();
            // 3276 equals 7500 / 75000 × 32768 = 3276.8 truncated, the register scale of 75
            // additions a millisecond into a 15-bit fraction.
            Assert.Contains("FollowTerrain 3000 -500 3276 0 0 0", Device.LogLine("USB Send FollowTerrain"));
        }

        [Fact]
        public void PauseContinueAndStopBecomeReadyInTheirStates()
        {
            MovePause pause = new MovePause();
            MoveContinue resume = new MoveContinue();
            MoveStop stop = new MoveStop();
            // While idle none of the three is ready; a running move makes pause and stop ready,
            // and pausing makes only continue ready.
            Assert.False(pause.IsReady || resume.IsReady || stop.IsReady);

            new Move { Function = MoveFunctionEnum.Move, AxisX = 100000, StepsPerSecond = 20000 }.run();
            Assert.True(pause.IsReady && stop.IsReady);
            Assert.False(resume.IsReady);
            pause.run();
            Assert.True(ncPod.Status.IsImmediateMotionPaused);
            Assert.True(resume.IsReady);
            Assert.False(pause.IsReady || stop.IsReady);
            int pausedAt = Device.Positions[0];
            Device.Wait(100);
            Assert.Equal(pausedAt, Device.Positions[0]);

            resume.run();
            Device.WaitUntil(() => Device.Positions[0] > pausedAt);
            stop.run();
            Assert.True(ncPod.Status.IsIdle);
            Assert.InRange(Device.Positions[0], pausedAt + 1, 99999);
        }

        [Fact]
        public void EmergencyStopEndsAMoveAndTheLatchResets()
        {
            EmergencyStop emergencyStop = new EmergencyStop();
            ResetEmergencyStopPinLatch reset = new ResetEmergencyStopPinLatch();
            // Both commands are ready while idle, unlike MoveStop; the emergency stop must leave
            // the machine idle at once, and the latch reset is logged as a USB send.
            Assert.True(emergencyStop.IsReady && reset.IsReady);
            new Move { Function = MoveFunctionEnum.Move, AxisX = 100000, StepsPerSecond = 20000 }.run();
            emergencyStop.run();
            Assert.True(ncPod.Status.IsIdle);
            reset.run();
            Assert.NotNull(Device.LogLine("USB Send ResetEmergencyStopPinLatch"));
        }
    }
}
