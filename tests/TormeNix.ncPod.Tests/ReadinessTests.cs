using TormeNix.ncPod;
using Xunit;

namespace TormeNix.ncPod.Tests
{
    public class ReadinessTests
    {
        public ReadinessTests()
        {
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

            ncPod.IsSdEnabled = false;
            Assert.Equal(1, calls);
            Assert.False(otherWasReady);

            ncPod.IsSdEnabled = false;
            Assert.Equal(1, calls);
            Assert.True(other.IsReady);
        }
    }
}
