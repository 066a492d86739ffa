/*
 * Checks the step values MachineDefinition derives and the limits it enforces, and checks how
 * StepCompiler turns step positions into velocity registers, one per millisecond, including
 * clamping and the refusal of speeds too slow to step. The register test replays the controller's
 * counting, so the positions it asserts follow from the register values alone.
 */
using System;
using TormeNix.ncPod;
using Xunit;

namespace TormeNix.ncPod.Tests
{
    public class DefinitionTests
    {
        [Fact]
        public void MachineDefinitionDerivesStepValuesFromTheSlowestAxis()
        {
            MachineDefinition machine = new MachineDefinition();
            // Axis 1 is made the slowest at 3 mm/s, and axis 2 gets a negative step size whose
            // sign is expected to be -1; the general acceleration expected is ten times the jog
            // acceleration.
            machine.Axes[1].MaxVelocityInMmPerSecond = 3;
            machine.Axes[2].StepSizeInStepsPerMm = -800;

            Assert.Equal(157480, machine.Axes[0].LengthInSteps);
            Assert.Equal(-1, machine.Axes[2].SignStepSizeInStepsPerMm);
            Assert.Equal(4724, machine.MaxVelocityInStepsPerSecond);
            Assert.Equal(4800, machine.JogAccelerationInStepsPerSecondPerSecond);
            Assert.Equal(48000, machine.GeneralAccelerationInStepsPerSecondPerSecond);
            machine.Validate();
        }

        [Fact]
        public void ValidateRefusesAStepRateOutsideTheControllerRange()
        {
            MachineDefinition machine = new MachineDefinition();
            // Validate refuses 50 mm/s as above the controller's step rate range and 0 as below
            // it.
            machine.Axes[0].MaxVelocityInMmPerSecond = 50;
            Assert.Throws<ApplicationException>(() => machine.Validate());
            machine.Axes[0].MaxVelocityInMmPerSecond = 0;
            Assert.Throws<ApplicationException>(() => machine.Validate());
        }

        [Fact]
        public void MachineDefinitionRefusesMoreThanSixAxes()
        {
            MachineDefinition machine = new MachineDefinition();
            machine.Axes = new AxisDefinition[6];
            Assert.Throws<ArgumentOutOfRangeException>(() => machine.Axes = new AxisDefinition[7]);
            Assert.Equal(6, machine.NumberOfAxes);
        }

        [Fact]
        public void StepCompilerVelocityRegistersReproduceTheRequestedPositions()
        {
            // Replays the registers the way the controller steps: 75 additions a millisecond to a
            // 15-bit fraction, one step on each overflow. The path goes forward, back, then creeps.
            StepCompiler compiler = new StepCompiler();
            short fraction = 0;
            int steps = 0;
            double target = 0;
            for (int millisecond = 0; millisecond < 300; millisecond++)
            {
                // For example, 10.5 steps a millisecond needs a register of about 10.5 / 75 ×
                // 32768 ≈ 4588, which overflows the fraction about 10.5 times in 75 additions.
                target += millisecond < 100 ? 10.5 : millisecond < 200 ? -3.25 : 0.004;
                compiler.moveTo(target);
                short velReg = compiler.VelReg;
                for (int i = 0; i < 75; i++)
                {
                    fraction += velReg;
                    // In C#'s default unchecked context the short sum wraps, so passing 32767, or
                    // dropping below zero for a negative register, leaves the fraction negative;
                    // masking keeps the 15 low bits and counts one step in the register's
                    // direction.
                    if (fraction < 0) { fraction &= 0x7FFF; steps += velReg > 0 ? 1 : -1; }
                }
                Assert.InRange(steps, target - 1, target + 1);
            }
        }

        [Fact]
        public void StepCompilerClampsADistanceTooLongForOneMillisecond()
        {
            StepCompiler compiler = new StepCompiler();
            compiler.moveTo(1000);
            // A full register gives at most about 75 steps a millisecond, so 1000 steps clamps to
            // the short limit for either sign.
            Assert.Equal(short.MaxValue, compiler.VelReg);
            compiler = new StepCompiler();
            compiler.moveTo(-1000);
            Assert.Equal(short.MinValue, compiler.VelReg);
        }

        [Fact]
        public void StepCompilerMovesOneAxisAtItsSpeedAndRefusesASpeedTooLowToStep()
        {
            // Disconnected, a stream that keeps growing fails on its first full block.
            if (ncPod.IsConnected) ncPod.Disconnect();
            StepCompiler compiler = new StepCompiler();
            DripFeed stream = new DripFeed();
            // The second call, with 2 where the first call had 1000, must throw
            // ArgumentOutOfRangeException.
            compiler.moveTo(0, stream, 1000, 10);
            Assert.Throws<ArgumentOutOfRangeException>(() => compiler.moveTo(0, stream, 2, 20));
        }
    }
}
