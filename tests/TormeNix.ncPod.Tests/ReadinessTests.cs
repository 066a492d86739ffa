/*
 * Checks when commands report IsReady as the connection, ApplicationEnabled and runAndThen
 * sequences change. The constructor starts every test disconnected with no sequence pending. The
 * first three tests count assignments to ncPod.IsSdEnabled to see when a pending runAndThen
 * callback fires and the hold is lifted. The last three connect the simulated Device and run real
 * moves.
 */
using System;
using TormeNix.ncPod;
using Xunit;

namespace TormeNix.ncPod.Tests
{
    public class ReadinessTests
    {
        public ReadinessTests()
        {
            // xUnit builds a new instance for each test, so this runs before every test; without
            // it, a connection or hold left by an earlier test would change IsReady.
            if (ncPod.IsConnected) ncPod.Disconnect();
            ncPod.ResetHostState();
        }

        [Fact]
        public void ReadinessFollowsConnectionAndApplicationEnabled()
        {
            Null nothing = new Null();
            Move move = new Move();
            Assert.True(nothing.IsReady);
            Assert.False(move.IsReady);

            nothing.ApplicationEnabled = false;
            ncPod.IsSdEnabled = false;
            Assert.False(nothing.IsReady);
        }

        [Fact]
        public void RunAndThenHoldsOtherCommandsUntilItsCommandIsDone()
        {
            Null other = new Null();
            Null partner = new Null { IsPartOfRunAndThen = true };
            int calls = 0;
            bool otherWasReady = true;
            partner.runAndThen(delegate() { calls++; otherWasReady = other.IsReady; });
            Assert.Equal(0, calls);

            // The first assignment fires the partner's code, and inside it other is still held, so
            // otherWasReady becomes false.
            ncPod.IsSdEnabled = false;
            Assert.Equal(1, calls);
            Assert.False(otherWasReady);

            // A second assignment does not call the code again, and by then the hold is gone.
            ncPod.IsSdEnabled = false;
            Assert.Equal(1, calls);
            Assert.True(other.IsReady);
        }

        [Fact]
        public void RunAndThenStartedFromTheCodeOfAnotherCallsItsOwnCode()
        {
            Null first = new Null { IsPartOfRunAndThen = true };
            Null second = new Null { IsPartOfRunAndThen = true };
            bool secondCalled = false;
            first.runAndThen(delegate() { second.runAndThen(delegate() { secondCalled = true; }); });
            // The first assignment runs first's code, which starts second; only the second
            // assignment runs second's code.
            ncPod.IsSdEnabled = false;
            ncPod.IsSdEnabled = false;
            Assert.True(secondCalled);
        }

        [Fact]
        public void RunAndThenOnACommandThatIsNotReadyHoldsNothingBack()
        {
            Move move = new Move { IsPartOfRunAndThen = true };
            // The throw leaves no hold behind, so a fresh Null is still ready.
            Assert.Throws<InvalidOperationException>(() => move.runAndThen(delegate() { }));
            Assert.True(new Null().IsReady);
        }

        [Fact]
        public void RunAndThenCallsItsCodeWhenTheMoveEnds()
        {
            Device.Connect();
            // 2000 steps at 20000 steps per second is about a 0.1 second move, so the sequence is
            // still pending when other is checked.
            Move move = new Move { Function = MoveFunctionEnum.Move, AxisX = 2000, StepsPerSecond = 20000, IsPartOfRunAndThen = true };
            SetCoordinates other = new SetCoordinates();
            bool called = false;
            move.runAndThen(delegate() { called = true; });
            Assert.False(other.IsReady);
            Device.WaitUntil(() => called);
            Assert.Equal(2000, Device.Positions[0]);
            Assert.True(other.IsReady);
        }

        [Fact]
        public void EmergencyStopBreaksASequence()
        {
            Device.Connect();
            // 100000 steps at 20000 steps per second takes about 5 seconds, long enough to stop it
            // partway.
            Move move = new Move { Function = MoveFunctionEnum.Move, AxisX = 100000, StepsPerSecond = 20000, IsPartOfRunAndThen = true };
            EmergencyStop emergencyStop = new EmergencyStop();
            bool called = false;
            move.runAndThen(delegate() { called = true; });
            Assert.True(emergencyStop.IsReady);
            emergencyStop.run();
            Device.WaitUntilIdle();
            // The extra 200 ms gives a late callback time to fire before the test asserts that it
            // never did.
            Device.Wait(200);
            Assert.False(called);
            Assert.True(new SetCoordinates().IsReady);
        }
    }
}
