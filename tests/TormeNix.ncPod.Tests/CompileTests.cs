/*
 * Compiles a small G-code program onto the SD card and as a drip feed, then checks where the
 * machine ends up, the bytes stored on the card, independence from the decimal separator of the
 * culture, and how a refused word is handled. xUnit builds a new instance for each test, so the
 * constructor connects a fresh device every time. compile writes the G-code to a temporary file,
 * starts CompileGCode, and pumps messages until the command and the compiler driver have both
 * finished; assertAtTheProgramEnd then checks what the program leaves behind.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TormeNix.gcodecompiler;
using TormeNix.ncPod;
using Xunit;

namespace TormeNix.ncPod.Tests
{
    public class CompileTests
    {
        /// <summary>
        /// G1 X1 Y0.5 F1200 moves two axes, S50 sets spindle speed, M62 P1 sets an output, G4 P0.1
        /// dwells and M2 ends; the bracketed remark has to be skipped for the program to compile.
        /// </summary>
        const string Program = "G21 G90\nG1 X1 Y0.5 F1200 (to the end point)\nS50 M62 P1\nG4 P0.1\nM2\n";

        public CompileTests()
        {
            Device.Connect();
        }

        static CompileGCode compile(string gCode, CompileModeEnum mode)
        {
            string fileName = Path.Combine(Path.GetTempPath(), "ncpod-test.ngc");
            File.WriteAllText(fileName, gCode);
            CompileGCode compile = new CompileGCode { FileName = fileName, CompileMode = mode };
            compile.run();
            // The command must not be ready straight after run, so compiling carries on while
            // WaitUntil pumps the message loop.
            Assert.False(compile.IsReady);
            Device.WaitUntil(() => compile.IsReady && !gcodecompilerDriver.IsCompiling);
            return compile;
        }

        static void assertAtTheProgramEnd()
        {
            // Each range spans two neighbouring steps, so either rounding of X1 and Y0.5 mm into
            // steps passes; 0x40 is the output word M62 P1 is expected to leave.
            Assert.InRange(Device.Positions[0], 1574, 1575);
            Assert.InRange(Device.Positions[1], 787, 788);
            Assert.Equal(0x40, ncPod.Status.outio);
        }

        [Fact]
        public void CompileOntoTheSdCardThenRunIt()
        {
            compile(Program, CompileModeEnum.SdCard);
            Assert.Null(ncPod.LastException);
            byte[] header = ncPod.SdCardFile.NewBuffer();
            ncPod.SdCardFile.ReadBlock(0, header);
            Assert.StartsWith("ncPOD file format version 1.0\n", Encoding.ASCII.GetString(header));
            byte[] last = ncPod.SdCardFile.NewBuffer();
            ncPod.SdCardFile.ReadBlock(2, last);
            Assert.Equal(0xFF, last[last.Length - 16]);
            // Scans the 32 records of 16 bytes for the first whose first byte is 0xB0 and expects
            // 50, from S50, at byte 5 of it; First throws if no such record exists.
            int spindleSpeed = Enumerable.Range(0, 32).First(i => last[i * 16] == 0xB0) * 16;
            Assert.Equal(50, last[spindleSpeed + 5]);
            // Compiling to the card must not move the machine; only SdRun plays the stored
            // program.
            Assert.Equal(0, Device.Positions[0]);

            new SdRun().run();
            Device.WaitUntil(() => ncPod.Status.ModeIsInteractive);
            assertAtTheProgramEnd();
        }

        [Fact]
        public void DripFeedRunsTheProgramAsItIsCompiled()
        {
            compile(Program, CompileModeEnum.DripFeed);
            Assert.Null(ncPod.LastException);
            assertAtTheProgramEnd();
        }

        [Fact]
        public void ACommaDecimalCultureCompilesTheSameProgram()
        {
            CultureInfo culture = CultureInfo.DefaultThreadCurrentCulture;
            // DefaultThreadCurrentCulture applies to threads that have not set their own culture,
            // and the finally restores it even if compiling throws.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                compile(Program, CompileModeEnum.DripFeed);
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = culture;
            }
            Assert.Null(ncPod.LastException);
            assertAtTheProgramEnd();
        }

        [Fact]
        public void CancelledFileChoiceCompilesNothing()
        {
            CompileGCode compile = new CompileGCode();
            Timer cancel = new Timer { Interval = 300 };
            cancel.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(form => form.Modal).ToList()) form.Close();
            };
            cancel.Start();
            Assert.False(compile.GetParameters());
            cancel.Dispose();
            Assert.EndsWith("square-1mm.ngc", compile.FileName);
        }

        [Fact]
        public void RefusedWordStoresNoEndMarkerAndKeepsTheError()
        {
            byte[] zeros = ncPod.SdCardFile.NewBuffer();
            ncPod.SdCardFile.WriteBlock(1, zeros);
            compile("G0 X0.1\nQ5\n", CompileModeEnum.SdCard);
            Assert.Contains("unknown word Q5 on line 2", ncPod.LastException.Message);
            Assert.NotNull(Device.LogLine("unknown word Q5 on line 2"));
            byte[] block = ncPod.SdCardFile.NewBuffer();
            ncPod.SdCardFile.ReadBlock(1, block);
            Assert.Equal(zeros, block);
        }
    }
}
