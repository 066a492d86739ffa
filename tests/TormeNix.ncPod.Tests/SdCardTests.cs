/*
 * Exercises the SD card on a connected simulated Device. The first test writes a raw block and
 * reads it back. The second stores a program and runs it through SdRun, SdPause and SdContinue.
 */
using TormeNix.ncPod;
using Xunit;

namespace TormeNix.ncPod.Tests
{
    public class SdCardTests
    {
        public SdCardTests()
        {
            Device.Connect();
        }

        [Fact]
        public void BlockWrittenIsReadBack()
        {
            byte[] written = ncPod.SdCardFile.NewBuffer();
            // The byte cast wraps i * 7 modulo 256, so the block holds a varying pattern rather
            // than one repeated value.
            for (int i = 0; i < written.Length; i++) written[i] = (byte)(i * 7);
            ncPod.SdCardFile.WriteBlock(40, written);
            byte[] read = ncPod.SdCardFile.NewBuffer();
            ncPod.SdCardFile.ReadBlock(40, read);
            Assert.Equal(written, read);
            Assert.True(ncPod.Status.ModeIsInteractive);
            ncPod.SdCardFile.LatchRequest();
            Assert.NotNull(Device.LogLine("USB Send SdLatchCard"));
        }

        [Fact]
        public void StoredProgramRunsPausesAndContinues()
        {
            SdCardFile file = ncPod.SdCardFile;
            file.StartWritingAt(0);
            file.MoveToPosition(new double[] { 100, 200, 300 });
            file.Output(0x40, 0x40);
            file.Delay(1);
            StepCompiler x = new StepCompiler();
            for (int millisecond = 1; millisecond <= 50; millisecond++)
            {
                // Targets rise by 10 per step and end at 500, and each Move stores the compiler's
                // VelReg. Starting from X = 100, this is why X ends near 600.
                x.moveTo(10 * millisecond);
                file.Move(new short[] { x.VelReg });
            }
            file.WriteEndOfFile();
            file.StopStoring();

            SdRun run = new SdRun();
            SdPause pause = new SdPause();
            SdContinue resume = new SdContinue();
            Assert.True(run.IsReady);
            run.run();
            Assert.True(ncPod.Status.ModeIsSdRun);
            Assert.True(pause.IsReady);
            pause.run();
            Assert.True(ncPod.Status.IsSdPaused);
            Assert.True(resume.IsReady);
            // The program is paused for 400 ms and the mode must still read SdRun, so pausing does
            // not end the program.
            Device.Wait(400);
            Assert.True(ncPod.Status.ModeIsSdRun);
            resume.run();
            // The return to interactive mode marks the end of the stored program.
            Device.WaitUntil(() => ncPod.Status.ModeIsInteractive);
            Assert.InRange(Device.Positions[0], 599, 601);
            Assert.Equal(new[] { 200, 300 }, new[] { Device.Positions[1], Device.Positions[2] });
            Assert.Equal(0x40, ncPod.Status.outio);
        }
    }
}
