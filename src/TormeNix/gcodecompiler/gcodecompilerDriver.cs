/*
 * Compiles a G-code file into device motion by running an external interpreter and translating its
 * text output. compileToMotionStream writes an ini file describing the machine and starts the
 * process with that file and the G-code path. It then skips the output up to the BEGIN MOTION
 * line, and compile pulls one parsed command at a time from getCompilerOutput and turns it into
 * MotionStream calls. Position lines go through one StepCompiler per axis, which yields one
 * millisecond of velocity registers per line. All state is static, so one compile runs at a time,
 * and startProcess throws while a process is open.
 */
using System;
using System.Diagnostics;
using System.IO;
using TormeNix.ncPod;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace TormeNix.gcodecompiler
{
	public class gcodecompilerDriver
	{
		//------------------------------------------------------------------
		private const short SpindleMask = 0x0040 ;
		
		//------------------------------------------------------------------
		private const short MistMask = 0x0020 ;

		//------------------------------------------------------------------
		private const short FloodMask = 0x0010 ;

		//------------------------------------------------------------------
		private static MachineDefinition machineDefinition ;

		//------------------------------------------------------------------
		private static double[] initialPositions;

		//------------------------------------------------------------------
		private static bool isOpen = false;

		//------------------------------------------------------------------
		private static int motionIdCompleted = 0;

		//------------------------------------------------------------------
		private static MotionStream motionStream;

		//------------------------------------------------------------------
		private static int percentComplete ;
		
		//------------------------------------------------------------------
		private static Process process ;

		//------------------------------------------------------------------
		private static StreamWriter logStream;

		//------------------------------------------------------------------
		private static StreamReader outputStream;

		//------------------------------------------------------------------
		private static StreamWriter inputStream;

		//------------------------------------------------------------------
		private static bool endOfStream;

		//------------------------------------------------------------------
		private static StepCompiler[] stepCompilers;

		//------------------------------------------------------------------
		private static int totalNumberOfSourceLines;

		//------------------------------------------------------------------
		private static bool isCompiling;

		//------------------------------------------------------------------
		private static BackgroundWorker worker ;

		//------------------------------------------------------------------
		private static bool isWorkerCancellationPending()
		{
			// With no worker set, compiling never counts as cancelled.
			return worker != null && worker.CancellationPending;
		}

		//------------------------------------------------------------------
		private static void workerReportProgress( int setPercentComplete )
		{
			// Only a change in the whole-number percentage is reported, so motion ids falling in
			// the same percent produce one report.
			if (setPercentComplete != percentComplete) 
			{
				percentComplete = setPercentComplete;
				if (worker != null)
					worker.ReportProgress(percentComplete) ;
			}
		}
		
		//------------------------------------------------------------------
		private static void compile()
		{
			CompilerOutput command;
			// Cancellation is checked before each command; getCompilerOutput returns false both at
			// the normal end of output and on cancellation.
			while (!isWorkerCancellationPending() && getCompilerOutput(out command))
			{
				switch (command.Type) 
				{
					case CompilerOutputEnum.InitPosition: 
						CompilerInitPositionOutput initPosition = (CompilerInitPositionOutput) command;
						for (int axisNumber = 0; axisNumber < machineDefinition.NumberOfAxes; axisNumber++) 
							initialPositions[axisNumber] = initPosition.positions[axisNumber];
						motionStream.MoveToPosition(initialPositions);
						break;
					case CompilerOutputEnum.ProbePosition:
						CompilerProbePositionOutput probePosition = (CompilerProbePositionOutput) command;
						// Probe moves always use normally closed polarity, with velocity and
						// positions already scaled to steps by getCompilerOutput.
						motionStream.MoveProbeToPosition(probePosition.velocity,probePosition.positions, ProbePolarity.NormallyClosed);
						break;
					case CompilerOutputEnum.Position:
						CompilerPositionOutput position = (CompilerPositionOutput) command;
						int axis;
						for (axis = 0; axis < machineDefinition.NumberOfAxes; axis++)
							stepCompilers[axis].moveTo(position.positions[axis]);
						short[] velRegs = new short[machineDefinition.NumberOfAxes] ;
						for (int axisNumber = 0; axisNumber < machineDefinition.NumberOfAxes; axisNumber++ ) 
						{
							velRegs[axisNumber] = stepCompilers[axisNumber].VelReg;
						}
						// One Move per position line sends every axis's register together, in axis
						// order.
						motionStream.Move(velRegs);
						break ;
					case CompilerOutputEnum.Wait:						
						motionStream.Wait(((CompilerWaitOutput)command).statusNumber);
						break;
					case CompilerOutputEnum.Delay:
						motionStream.Delay(((CompilerDelayOutput) command).delayInSeconds);
						break;
					case CompilerOutputEnum.Output:
						CompilerOutputOutput output = (CompilerOutputOutput) command;
						short mask = 0x0000;
						switch (output.outputNumber) 
						{
							case 1:
								mask = SpindleMask;
								break;
							case 2:
								mask = MistMask;
								break;
							case 3:
								mask = FloodMask;
								break;
							case 4:
								mask = 0x80 ;
								break ;
							case 5:
                                mask = 0x08;
								break ;
						}
						// The value carries the mask's bits when the output is on and zero when it
						// is off.
						motionStream.Output(mask, output.outputState ? mask : (short)0);
						break;
					case CompilerOutputEnum.Spindle:
						motionStream.Output(SpindleMask, ((CompilerSpindleOutput)command).onOff ? SpindleMask : (short)0);
						break;
					case CompilerOutputEnum.SpindleSpeed:
						// The value named speedInRpm is used as a percentage: the sign is dropped,
						// it is capped at 100 and then truncated, so -150 becomes 100 and 42.9
						// becomes 42.
						double percentOfAbsoluteMaxSpeed = ((CompilerSpindleSpeedOutput)command).speedInRpm ;
						percentOfAbsoluteMaxSpeed = System.Math.Abs( percentOfAbsoluteMaxSpeed );//make sure a negative speed is not sent to the spindle.
						if( percentOfAbsoluteMaxSpeed > 100.0) //if gt 100%....set to 100%.
							percentOfAbsoluteMaxSpeed = 100.0;
						motionStream.PwmOutput( (int)percentOfAbsoluteMaxSpeed);
						break;
					case CompilerOutputEnum.Mist:
						motionStream.Output(MistMask, ((CompilerMistOutput)command).onOff ? MistMask : (short)0);
						break;
					case CompilerOutputEnum.Flood:
						motionStream.Output(FloodMask, ((CompilerFloodOutput)command).onOff ? FloodMask : (short)0);
						break;
				} //switch( command.Type )
			}
		}

		//------------------------------------------------------------------
		private static bool getCompilerOutput(out CompilerOutput command) 
		{
			// Reads lines until one becomes a command, an ERROR line appears, output ends or
			// cancellation is requested. Unrecognised lines are logged by ReadLine and skipped.
			command = null;
			string error = null;
			while (!isWorkerCancellationPending() && error == null && !endOfStream && command == null) 
			{
				string output = ReadLine();
				if (endOfStream)
					continue;
				try
				{
					CompilerPositionOutput linePosition = new CompilerPositionOutput();
					string[] lineFields = output.Split(' ');
					linePosition.positions = new double[ machineDefinition.NumberOfAxes ] ;
					for (int axisNumber = 0; axisNumber < machineDefinition.NumberOfAxes; axisNumber++)
					{
						AxisDefinition axis = machineDefinition.Axes[axisNumber] ;
						double doublePosition = Double.Parse(lineFields[axisNumber], CultureInfo.InvariantCulture);
						linePosition.positions[axisNumber] = doublePosition * axis.StepSizeInStepsPerMm;
					}
					command = linePosition;
					return true;
				}
				catch
				{
				}
				// Any failure above, such as a word, a missing field or an empty field from a
				// doubled space, falls through to these keyword checks.
				if (Regex.IsMatch(output, "^ERROR")) 
				{
					error = output ;
				} 
				else if (Regex.IsMatch(output, "^INITPOSITION")) 
				{
					CompilerInitPositionOutput position = new CompilerInitPositionOutput();
					string[] fields = output.Split(' ');
					int index = 1;
					position.positions = new double[ machineDefinition.NumberOfAxes ] ;
					// Fields start at index 1, after the INITPOSITION word.
					for (int axisNumber = 0; axisNumber < machineDefinition.NumberOfAxes ; index++, axisNumber++) 
					{
						AxisDefinition axis = machineDefinition.Axes[axisNumber] ;
						double doublePosition = Double.Parse(fields[index], CultureInfo.InvariantCulture);
						// conversion from mm to steps is done here.
						position.positions[axisNumber] = doublePosition *  axis.StepSizeInStepsPerMm;
					}
					command = position;
				} 
				else if (Regex.IsMatch(output, "^PROBE")) 
				{
					CompilerProbePositionOutput position = new CompilerProbePositionOutput();
					string[] fields = output.Split(' ');
					// PROBE lines carry a feed value in field 1 and axis targets from field 2
					// onward, and the targets are truncated to whole steps.
					double doubleVelocity = Double.Parse(fields[1], CultureInfo.InvariantCulture);
					position.positions = new double[ machineDefinition.NumberOfAxes ] ;
					for (int axisNumber = 0 ; axisNumber < machineDefinition.NumberOfAxes ; axisNumber++) 
					{
						AxisDefinition axis = machineDefinition.Axes[ axisNumber ] ;
						double doublePosition = Double.Parse(fields[axisNumber + 2], CultureInfo.InvariantCulture);
						position.positions[axisNumber] = (int)( doublePosition * axis.StepSizeInStepsPerMm);
						// The velocity comes from the last axis with a nonzero target, scaled by
						// that axis's steps per mm. If every target is zero, it keeps whatever
						// value the object was created with.
						if (doublePosition != 0) 
						{
							position.velocity = (int) (doubleVelocity*machineDefinition.Axes[axisNumber].StepSizeInStepsPerMm) ;
						}
					}
					command = position;
				} 
				else if (Regex.IsMatch(output, "SPINDLE SPEED (-{0,1}[0-9.]+)")) 
				{
					Match match = Regex.Match(output, "SPINDLE SPEED (-{0,1}[0-9.]+)");
					command = new CompilerSpindleSpeedOutput(Double.Parse(match.Groups[1].Captures[0].ToString(), CultureInfo.InvariantCulture));
				} 
				else if (output == "SPINDLE ON") 
				{
					CompilerSpindleOutput spindle = new CompilerSpindleOutput();
					spindle.onOff = true;
					command = spindle;
				} 
				else if (output == "SPINDLE OFF") 
				{
					CompilerSpindleOutput spindle = new CompilerSpindleOutput();
					spindle.onOff = false;
					command = spindle;
				} 
				else if (output == "MIST ON") 
				{
					CompilerMistOutput mist = new CompilerMistOutput();
					mist.onOff = true;
					command = mist;
				} 
				else if (output == "MIST OFF") 
				{
					CompilerMistOutput mist = new CompilerMistOutput();
					mist.onOff = false;
					command = mist;
				} 
				else if (output == "FLOOD ON") 
				{
					CompilerFloodOutput flood = new CompilerFloodOutput();
					flood.onOff = true;
					command = flood;
				} 
				else if (output == "FLOOD OFF") 
				{
					CompilerFloodOutput flood = new CompilerFloodOutput();
					flood.onOff = false;
					command = flood;
				} 
				else if (Regex.IsMatch(output, "DELAY ([0-9.]+)")) 
				{
					Match match = Regex.Match(output, "DELAY ([0-9.]+)");
					command = new CompilerDelayOutput(Double.Parse(match.Groups[1].Captures[0].ToString(), CultureInfo.InvariantCulture));
				} 
				else if (Regex.IsMatch(output, "DOUT ([0-9]+) ([0-9]+)")) 
				{
					Match match = Regex.Match(output, "DOUT ([0-9]+) ([0-9]+)");
					// A second number equal to 1 means on; any other value means off.
					command = new CompilerOutputOutput(Int16.Parse(match.Groups[1].Captures[0].ToString()), Int16.Parse(match.Groups[2].Captures[0].ToString()) == 1);
				} 
				else if (Regex.IsMatch(output, "TOOLCHANGE (\\d+)")) 
				{ 
					Match match = Regex.Match(output, "TOOLCHANGE (\\d+)");
					// A tool change becomes a wait on the status number equal to the tool number.
					command = new CompilerWaitOutput(Int16.Parse(match.Groups[1].Captures[0].ToString()));
				} 
				else if (Regex.IsMatch(output, "motion.id", RegexOptions.IgnoreCase)) 
				{
					// The test above accepts any case and any character between motion and id, but
					// the number is read only when the text is exactly motion id followed by
					// digits. Either way the line yields a no-op command.
					Match match = Regex.Match(output, "motion id (\\d+)");
					if (match.Success) 
					{
						int motionId = int.Parse(match.Groups[1].Captures[0].ToString());
						if (motionId != 0) 
						{
							motionIdCompleted = motionId;
							// Progress is the motion id over the source line count: id 50 in a
							// 200-line file reports 25 percent, and the result is capped at 100.
							float floatPercentComplete = (float)motionIdCompleted
								/totalNumberOfSourceLines * 100.0f ;
							workerReportProgress( Math.Min( (int)floatPercentComplete, 100 )) ;
						}
					}
					command = new CompilerNopOutput();
				}
			}
			
			// After the loop a command is returned first, then an error throws, then cancellation
			// returns false without waiting. Otherwise output has ended, and the exit code decides
			// between a normal end and an exception.
			if (command != null)
				return true;
			if (error != null)
				throw new ApplicationException(String.Format("compile error: {0}", error));
			// A cancelled compile ends here; stopProcess kills the interpreter.
			if (isWorkerCancellationPending())
				return false;
			process.WaitForExit();
			if (process.ExitCode != 0)
				throw new ApplicationException(String.Format("compile error exit code: {0}", process.ExitCode));
			return false;
		}

		//------------------------------------------------------------------
		private static int numberOfLinesInFile(string fileName) 
		{
			int count = 0;
			// Counts lines for the progress denominator, so an empty file gives 0, and the reader
			// is closed even if reading throws.
			StreamReader reader = new StreamReader(fileName);
			try 
			{
				bool done = false;
				while (!done)
				{
					if (reader.ReadLine() != null)
						count++;
					else
						done = true;
				}
			} 
			finally 
			{
				reader.Close();
			}
			return count;
		}

		//------------------------------------------------------------------
		private static void startProcess(string workingDirectoryPath, string executablePath, string gCodeFileName, string iniFileName) 
		{
			if (isOpen)
				throw new ApplicationException("GCodeCompiler is already open");

			// The ini file is written into the working directory, joined with a backslash, while
			// the process gets only the bare name and finds it through WorkingDirectory.
			string iniFilePath = workingDirectoryPath + @"\"+iniFileName;
			logStreamWriteLine("iniFileName:          " + iniFileName);
			logStreamWriteLine("workingDirectoryPath: " + workingDirectoryPath);
			logStreamWriteLine("executablePath:       " + executablePath);
			logStreamWriteLine("iniFilePath:          " + iniFilePath);
			logStreamWriteLine("gCodeFilename:        " + gCodeFileName);
		
			// isOpen is set before the ini file and the process are made, so if either fails,
			// compileToMotionStream's finally block still calls stopProcess.
			isOpen = true;
			motionIdCompleted = 0;

			writeIniFile(iniFilePath);

			process = new Process();
			process.StartInfo.CreateNoWindow = true;
			process.StartInfo.UseShellExecute = false;
            
			// Backslashes in the G-code path become forward slashes, and the quotes keep a path
			// with spaces as one argument.
			string forLinuxGccGcodeRobot = gCodeFileName.Replace( '\\', '/' ) ;
			process.StartInfo.Arguments = "-ini " + iniFileName + " \"" + forLinuxGccGcodeRobot + "\"";
			logStreamWriteLine("arguments: " + process.StartInfo.Arguments);
			process.StartInfo.RedirectStandardError = true;
			process.StartInfo.RedirectStandardInput = true;
			process.StartInfo.RedirectStandardOutput = true;
			process.StartInfo.UseShellExecute = false;
			process.StartInfo.FileName = executablePath;
			process.StartInfo.WorkingDirectory = workingDirectoryPath ;
			process.Start();
			// Standard error is read in the background and dropped, so a full pipe cannot block the
			// interpreter.
			process.BeginErrorReadLine();
			
			outputStream = process.StandardOutput;
			inputStream = process.StandardInput;
			// Five empty lines go to the interpreter's input before its output is scanned for
			// BEGIN MOTION.
			inputStream.WriteLine();
			inputStream.WriteLine();
			inputStream.WriteLine();
			inputStream.WriteLine();
			inputStream.WriteLine();

			endOfStream = false;
			string output;
			bool foundBeginMotion = false;
			// Output before the exact line BEGIN MOTION, with its trailing space, is only logged.
			// If the stream ends first, endOfStream stays set and the first getCompilerOutput call
			// goes straight to the exit code check.
			while (!endOfStream && !foundBeginMotion) 
			{
				output = ReadLine();
				if (!endOfStream && output == "BEGIN MOTION ")
					foundBeginMotion = true;
			}
		}

		//------------------------------------------------------------------
		static int inputCounter = 0;

		//------------------------------------------------------------------
		private static string ReadLine() 
		{
			// inputCounter counts lines read and goes back to 0 before a read once it reaches
			// 1000, so it holds 1 to 1000 after any read.
			if (inputCounter >= 1000)
			  inputCounter = 0;


			string outputLine = outputStream.ReadLine();
			inputCounter++;
			// A null line marks the end of output for every loop that tests endOfStream.
			endOfStream = outputLine == null;
			if (outputLine != null)
				logStreamWriteLine(outputLine);
			return outputLine;
		}

		//------------------------------------------------------------------
		private static
		void logStreamWriteLine( string line )
		{
			// Logging is optional, and with no log file open the lines are dropped.
			if (logStream != null)
				logStream.WriteLine(line);
		}

		//------------------------------------------------------------------
		private static void stopProcess() 
		{
			if (!isOpen)
				throw new ApplicationException("GCodeCompiler is not open");
			try 
			{
				// Kill failures, such as the process exiting in between, are ignored, so isOpen is
				// always cleared.
				if (!process.HasExited)
					process.Kill();
			} 
			catch 
			{
			} 
			finally 
			{
				isOpen = false;
				// Null only when the first compile fails before its process is made.
				if (process != null)
					process.Dispose();
			}
		}

		//------------------------------------------------------------------
		private static void writeIniFile(string iniFileName) 
		{
			IniFileWriter writer = null;
			try 
			{
				writer = new IniFileWriter(iniFileName) ;
				// Sections and keys go in this order into a fresh file that replaces any earlier
				// one. Decimal values use the invariant culture, so the separator is a period in
				// every locale.
				writer.section("EMC");
				writer.parameter("MACHINE", "NCPOD");
				writer.parameter("DEBUG", "0x00000003");

				writer.section("EMCIO");
				writer.parameter("TOOL_TABLE", "gcodecompiler.tbl");

				writer.section("EMCMOT");
				writer.parameter("BASE_PERIOD", 1000000);
				writer.parameter("SERVO_PERIOD", 1000000);
				writer.parameter("TRAJ_PERIOD", 10000000);

				writer.section("RS274NGC");
				writer.parameter("PARAMETER_FILE", "gcodecompiler.var");

				writer.section("TASK");
				writer.parameter("CYCLE_TIME", -1);

				writer.section("TRAJ");

				writer.parameter("AXES",machineDefinition.NumberOfAxes);  

				StringBuilder buffer = new StringBuilder();
				int axis;
				// COORDINATES lists AXIS0, AXIS1 and so on, each followed by a space, so three
				// axes give AXIS0 AXIS1 AXIS2 with a trailing space.
				for (axis = 0; axis < machineDefinition.NumberOfAxes; axis++)
				{
					buffer.Append("AXIS");
					buffer.Append(axis.ToString());
					buffer.Append(" ");
				}
				writer.parameter("COORDINATES", buffer.ToString());
				writer.parameter("LINEAR_UNITS",  "1.0");
				writer.parameter("ANGULAR_UNITS", "1.0");
				writer.parameter("CYCLE_TIME", "0.001");
				writer.parameter("DEFAULT_VELOCITY", 1);
				writer.parameter("MAX_VELOCITY", machineDefinition.MaxVelocityInMmPerSecond.ToString(CultureInfo.InvariantCulture));

				writer.parameter("DEFAULT_ACCELERATION", 1);
                writer.parameter("MAX_ACCELERATION", machineDefinition.MaxAccelerationInMmPerSecondPerSecond.ToString(CultureInfo.InvariantCulture));

				// One AXIS_n section per axis, numbered from 0, carries that axis's own velocity
				// and acceleration limits.
				for (axis = 0; axis < machineDefinition.NumberOfAxes; axis++)
				{
					AxisDefinition axisDefinition = machineDefinition.Axes[axis];
					writer.section("AXIS_" + axis);
					writer.parameter("TYPE", "LINEAR");
					writer.parameter("UNITS", "1.0");
					writer.parameter("MAX_VELOCITY", axisDefinition.MaxVelocityInMmPerSecond.ToString(CultureInfo.InvariantCulture));
                    writer.parameter("MAX_ACCELERATION", axisDefinition.MaxAccelerationInMmPerSecondPerSecond.ToString(CultureInfo.InvariantCulture));
					writer.parameter("BACKLASH", "0.000");
				}
			} 
			finally 
			{
				// The writer is closed even if a parameter call throws, so the file handle is
				// released.
				if (writer != null)
					writer.close();
			}
		}

		//------------------------------------------------------------------
		public static void compileToMotionStream(
			string workingDirectoryPath, 
			string executablePath,
			MotionStream setMotionStream, 
			MachineDefinition setMachineDefinition,
			string setGCodeFileName,
			string setIniFileName,
			string logFilePath) 
		{
			// A null or empty path turns off logging for this compile.
			if (logFilePath != null && logFilePath != "")
				logStream = new StreamWriter(logFilePath);
	
			isCompiling = true;
			motionStream = setMotionStream;
			machineDefinition = setMachineDefinition;
			// Fresh StepCompilers start each compile from position zero with no fractional
			// remainder.
			stepCompilers = new StepCompiler[machineDefinition.NumberOfAxes];
			for (int axis = 0; axis < machineDefinition.NumberOfAxes; axis++)
				stepCompilers[axis] = new StepCompiler();

			// Exceptions from compiling leave this method, so a caller can tell a failed compile
			// from a finished one; the finally block still closes the log and stops the process.
			try 
			{
				// The source line count must be known before the process runs, since progress
				// divides by it.
				totalNumberOfSourceLines = numberOfLinesInFile(setGCodeFileName);
				workerReportProgress(0);
                initialPositions = new double[machineDefinition.NumberOfAxes];
				startProcess(workingDirectoryPath, executablePath, setGCodeFileName, setIniFileName);
				compile();
			} 
			finally 
			{
				if (logStream != null) 
				{
					logStream.Close();
					logStream = null;
				}
				// The process is stopped only if it was started, so the first error is the one
				// that leaves this method.
				if (isOpen)
					stopProcess();
				// isCompiling goes false only after cleanup, so IsCompiling stays true until the
				// process is stopped.
				isCompiling = false;
			}
		}

		//------------------------------------------------------------------
		public
		static
		double[] InitialPositions
		{
			// Returns the shared array itself, which INITPOSITION lines refill and the next
			// compile replaces.
			get { return initialPositions; }
		}

		//------------------------------------------------------------------
		public
		static
		bool IsCompiling
		{
			get { return isCompiling ;}
		}
	}
}
