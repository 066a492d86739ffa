/*
 * Walks through the connection life cycle: connecting with its version checks, switching between
 * flash configuration and motion controller mode, disconnecting, refusing old firmware, the status
 * timer's change events, and a failing status tick. The class has no constructor, so each test
 * connects through Device.Connect, and tests that change shared state restore it before they end.
 */
using System;
using TormeNix.ncPod;
using Xunit;

namespace TormeNix.ncPod.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void ConnectChecksTheLoaderAndFirmwareThenDisconnects()
        {
            Device.Connect();
            Assert.True(ncPod.IsConnectedToMotionController);
            Assert.InRange(ncPod.LoaderStatus.firmwareLoaderVersion, 1000u, 1999u);
            Assert.Equal(2031, ncPod.FirmwareVersionInstalled);
            Assert.False(ncPod.FirmwareMustBeUpdated);
            Assert.Equal("The ncPod is connected and operational", ncPod.StatusSummary);
            // A second Connect while connected must throw InvalidOperationException, and so must a
            // second Disconnect below.
            Assert.Throws<InvalidOperationException>(() => ncPod.Connect());

            ncPod.BeginFlashConfigurationMode();
            Assert.True(ncPod.IsConnected);
            Assert.False(ncPod.IsConnectedToMotionController);
            // In flash configuration mode the USB link stays up, but a command that needs the
            // motion controller, such as SetOutputPins, is not ready.
            Assert.False(new SetOutputPins().IsReady);
            ncPod.BeginMotionControllerMode();
            Assert.True(ncPod.IsConnectedToMotionController);

            ncPod.Disconnect();
            Assert.False(ncPod.IsConnected);
            Assert.Equal("Please check ncPod power and USB cable", ncPod.StatusSummary);
            Assert.Throws<InvalidOperationException>(() => ncPod.Disconnect());
        }

        [Fact]
        public void ConnectRefusesFirmwareOlderThanTheMinimum()
        {
            if (ncPod.IsConnected) ncPod.Disconnect();
            // 2030 is one below the 2031 the first test expects, and Connect must refuse it with
            // ApplicationException and stay disconnected; the finally clears the variable before
            // the device is reconnected.
            Environment.SetEnvironmentVariable("NCPOD_FIRMWARE_VERSION", "2030");
            try
            {
                ApplicationException error = Assert.Throws<ApplicationException>(() => ncPod.Connect());
                Assert.Contains("Firmware must be updated", error.Message);
                Assert.True(ncPod.FirmwareMustBeUpdated);
                Assert.Equal(2030, ncPod.FirmwareVersionInstalled);
                Assert.False(ncPod.IsConnected);
            }
            finally
            {
                Environment.SetEnvironmentVariable("NCPOD_FIRMWARE_VERSION", null);
            }
            Device.Connect();
            Assert.False(ncPod.FirmwareMustBeUpdated);
        }

        [Fact]
        public void StatusTimerRaisesConditionsAndPositionsChanged()
        {
            Device.Connect();
            int conditions = 0;
            int positions = 0;
            EventHandler onConditions = delegate { conditions++; };
            EventHandler onPositions = delegate { positions++; };
            ncPod.ConditionsChanged += onConditions;
            ncPod.PositionsChanged += onPositions;
            try
            {
                new Move { Function = MoveFunctionEnum.Move, AxisX = 20000, StepsPerSecond = 10000 }.run();
                // ConditionsChanged must fire once as soon as run returns and a second time by the
                // time the move is idle; 20000 steps at 10000 steps per second takes about two
                // seconds, well inside WaitUntil's 20-second limit.
                Assert.Equal(1, conditions);
                Device.WaitUntil(() => positions > 0);
                Device.WaitUntilIdle();
                Assert.Equal(2, conditions);
                Assert.Equal(20000, Device.Positions[0]);
            }
            finally
            {
                ncPod.ConditionsChanged -= onConditions;
                ncPod.PositionsChanged -= onPositions;
            }
        }

        [Fact]
        public void AFailingStatusTickDisconnectsAndKeepsTheError()
        {
            Device.Connect();
            new SetSimulationMode { SimulationEnabled = true }.run();
            // With no machine definition the next status tick must throw NullReferenceException,
            // disconnect, and keep the exception until ClearLastException; reconnecting and
            // running SetSimulationMode again puts the state back for later tests.
            ncPod.MachineDefinition = null;
            Device.WaitUntil(() => !ncPod.IsConnected);
            Assert.IsType<NullReferenceException>(ncPod.LastException);
            ncPod.ClearLastException();
            Assert.Null(ncPod.LastException);
            Device.Connect();
            new SetSimulationMode().run();
        }
    }
}
