/*
 * Static hub for one USB motion controller, owning the device, its three endpoints, the connection
 * state, the last parsed Status and the global flags that commands read to decide readiness.
 * Connect checks the loader and firmware before marking the connection. After that, a Windows
 * Forms timer, once StatusTimerEnabled is set, polls status and raises ConditionsChanged when
 * flags, mode, outputs or home switches change, or PositionsChanged when only positions move.
 * sendCommand also refreshes status, so these events can fire synchronously inside a command's
 * run. G code compiles run on a BackgroundWorker that writes into a motion stream.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Threading;
using System.Timers;

using TormeNix.gcodecompiler;

namespace TormeNix.ncPod
{
    static public class ncPod
    {
		public const int MaxNumberOfAxes = 6;
        private const int CommandBlockSize = 64;
        /// <summary>
        /// The static constructor creates the data, status and command endpoints as numbers 1, 2
        /// and 3, with these buffer sizes.
        /// </summary>
        internal static int DataBlockSize = 512;
        internal static UsbEndpoint dataEndpoint;
        internal static DripFeed DripFeed;
        /// <summary>
        /// Installed firmware below this number makes the motion mode step close the device and
        /// throw.
        /// </summary>
        public static int FirmwareMinimumVersionRequired = 2031;
        internal static LoaderStatus loaderStatus;
        public static Log Log;
        public static MachineDefinition MachineDefinition;
        /// <summary>
        /// Only when this is true does the status tick fabricate home switch inputs from positions.
        /// </summary>
        internal static bool simulationMode = false;
        public static SdCardFile SdCardFile;
        private const int StatusBlockSize = 64;
        public static Status Status;
        private static UsbEndpoint commandEndpoint;
        /// <summary>
        /// Incremented before each send, so the first command sent carries 1; Connect does not
        /// reset it.
        /// </summary>
        private static uint commandSequenceNumber = 0;
        private static ConnectionStateEnum connectionState = ConnectionStateEnum.Disconnected;
        private static UsbDevice device = new UsbDevice();
        private static int firmwareVersionInstalled;
        private static bool firmwareMustBeUpdated;
        private static bool isMomentaryCommandRunning = false;
        /// <summary>
        /// Set by Command.runAndThen; while it is true, SetIsReady keeps every command not ready
        /// except those marked part of the sequence or emergency stops.
        /// </summary>
        private static bool isRunAndThenActive = false;
        private static bool isSdEnabled;
        private static Exception lastException;
        private static int simulatedHomeSwitchPins;
        private static UsbEndpoint statusEndpoint;
        /// <summary>
        /// A Windows Forms timer, so Tick is raised through the message loop of the thread that
        /// owns it.
        /// </summary>
        private static System.Windows.Forms.Timer statusTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Replaced on each sendMotionStream, so IsWorkerBusy looks only at the latest worker.
        /// </summary>
        private static BackgroundWorker worker;

        static ncPod()
        {
            // The endpoints are created once and reused across connects; only the device is opened
            // and closed.
            dataEndpoint = device.endpoint(1, DataBlockSize);
            statusEndpoint = device.endpoint(2, StatusBlockSize);
            commandEndpoint = device.endpoint(3, CommandBlockSize);

            Log = new Log();
            SdCardFile = new SdCardFile();
            DripFeed = new DripFeed();

            // The timer is wired here but not started; StatusTimerEnabled turns polling on.
            statusTimer.Tick += new EventHandler(statusTimer_Tick);
        }

        public static void BeginFlashConfigurationMode()
        {
            beginFlashConfigurationMode();
            setConnectionState(ConnectionStateEnum.ConnectedToFlashConfiguration);
        }

        public static void BeginMotionControllerMode()
        {
            beginMotionControllerMode();
            setConnectionState(ConnectionStateEnum.ConnectedToMotionController);
        }

        /// <summary>
        /// Lets a caller acknowledge an error so LastException reports only later failures.
        /// </summary>
        public static void ClearLastException()
        {
            lastException = null;
        }

        public static void Connect()
        {
            // The firmware fields are cleared first, so a failed connect does not leave values
            // from an earlier one.
            if (IsConnected) throw new InvalidOperationException("ncPod is already connected");
            firmwareVersionInstalled = 0;
            firmwareMustBeUpdated = false;
            device.open();
            try
            {
                // Loader mode must answer before application mode starts. Only the public
                // BeginMotionControllerMode sets the connected state, so a failure in either step
                // leaves the state Disconnected.
                beginFlashConfigurationMode();
                BeginMotionControllerMode();
            }
            catch
            {
                // A failure before the state changes closes the device, so the next connect can
                // open it again.
                if (!IsConnected)
                {
                    // Close errors are ignored because beginMotionControllerMode may already have
                    // closed the device before throwing; the original exception is the one
                    // rethrown.
                    try
                    { device.close(); }
                    catch { }
                }
                throw;
            }
        }

        static public event EventHandler ConditionsChanged;

        public static void Disconnect()
        {
            if (!IsConnected) throw new InvalidOperationException("ncPod is not connected");
            // The device is closed before the state changes, so ConditionsChanged handlers see
            // Disconnected only after the device is gone.
            device.close();
            setConnectionState(ConnectionStateEnum.Disconnected);
        }

        public static bool FirmwareMustBeUpdated
        {
            get
            {
                return firmwareMustBeUpdated;
            }
        }

        public static int FirmwareVersionInstalled
        {
            get
            {
                return firmwareVersionInstalled;
            }
        }

        /// <summary>
        /// The three immediate-motion checks form a cycle: start needs everything idle, pause needs
        /// the immediate motion moving and unpaused, and continue needs it paused with motion
        /// stopped.
        /// </summary>
        static internal bool IsImmediateMotionReadyToContinue
        {
            get
            {
                return IsConnectedToMotionController &&
                    Status.IsImmediateMotionInProgress &&
                    !Status.IsMotionInProgress &&
                    Status.IsImmediateMotionPaused;
            }
        }

        static internal bool IsImmediateMotionReadyToPause
        {
            get
            {
                return IsConnectedToMotionController &&
                    Status.IsImmediateMotionInProgress &&
                    Status.IsMotionInProgress &&
                    !Status.IsImmediateMotionPaused;
            }
        }

        static internal bool IsImmediateMotionReadyToStart
        {
            get
            {
                return IsConnectedToMotionController &&
                    !Status.IsMotionInProgress &&
                    !Status.IsImmediateMotionInProgress &&
                    !Status.ModeIsSdRun &&
                    !Status.ModeIsSdStore &&
                    !IsMotionStreamInProgress;
            }
        }

        public static bool IsConnectedToMotionController
        {
            get
            {
                return connectionState == ConnectionStateEnum.ConnectedToMotionController;
            }
        }

        public static bool IsConnected
        {
            get
            {
                return (connectionState != ConnectionStateEnum.Disconnected);
            }
        }

        public static bool IsMomentaryCommandRunning
        {
            get
            {
                return isMomentaryCommandRunning;
            }
            set
            {
                // Writing through this property logs each change, while ResetHostState writes the
                // field directly and does not.
                isMomentaryCommandRunning = value;
                Log.add("IsMomentaryCommandRunning " + isMomentaryCommandRunning.ToString());
            }
        }

        static internal bool IsSdEnabledAndPresent
        {
            get
            {
                // This reads Status without a connection check, so a status read must have
                // happened first.
                return IsSdEnabled && Status.IsSdCardPresent;
            }
        }

        static internal bool IsSdLatched
        {
            get
            {
                return !Status.IsSdCardNotLatched;
            }
        }

        static internal bool IsMotionStreamInProgress
        {
            get
            {
                // Busy is taken from the device mode in the last status, not from the worker, so a
                // stream counts as in progress only once the device reports SD store mode.
                return IsSdStoring;
            }
        }

        static internal bool IsRunAndThenActive
        {
            get
            {
                return isRunAndThenActive;
            }
            set
            {
                // This is only logged; ConditionsChanged is not raised, so commands pick up the
                // new flag at their next readiness recomputation.
                isRunAndThenActive = value;
                Log.add("IsRunAndThenActive " + isRunAndThenActive.ToString());
            }
        }

        /// <summary>
        /// The SD checks mirror the immediate-motion ones but also need SD enabled with a card
        /// present; start and store both need interactive mode, and store also needs no stream
        /// already storing.
        /// </summary>
        static internal bool IsSdReadyToContinue
        {
            get
            {
                return IsConnectedToMotionController &&
                    IsSdEnabledAndPresent &&
                    Status.ModeIsSdRun &&
                    !Status.IsMotionInProgress &&
                    Status.IsSdPaused;
            }
        }

        static internal bool IsSdReadyToPause
        {
            get
            {
                return IsConnectedToMotionController &&
                    IsSdEnabledAndPresent &&
                    Status.ModeIsSdRun &&
                    Status.IsMotionInProgress &&
                    !Status.IsSdPaused;
            }
        }

        static internal bool IsSdReadyToStart
        {
            get
            {
                return IsConnectedToMotionController &&
                    IsSdEnabledAndPresent &&
                    !Status.IsImmediateMotionInProgress &&
                    !Status.IsMotionInProgress &&
                    Status.ModeIsInteractive;
            }
        }

        static internal bool IsSdReadyToStore
        {
            get
            {
                return IsConnectedToMotionController &&
                    IsSdEnabledAndPresent &&
                    !Status.IsImmediateMotionInProgress &&
                    !Status.IsMotionInProgress &&
                    Status.ModeIsInteractive &&
                    !IsMotionStreamInProgress;
            }
        }

        static internal bool IsSdStoring
        {
            get
            {
                return IsConnectedToMotionController &&
                    Status.ModeIsSdStore;
            }
        }

        public static bool IsSdEnabled
        {
            get
            {
                return isSdEnabled;
            }
            set
            {
                isSdEnabled = value;
                // Raising ConditionsChanged makes every command recompute readiness, including the
                // SD checks that depend on this flag.
                OnConditionsChanged("IsSdEnabled");
            }
        }

        static internal bool IsWorkerBusy
        {
            get
            {
                // False before the first stream and after the latest worker finishes.
                return (worker != null && worker.IsBusy);
            }
        }

        public static Exception LastException
        {
            get
            {
                return lastException;
            }
        }

        public static LoaderStatus LoaderStatus
        {
            get
            {
                return loaderStatus;
            }
        }

        static internal void sendMotionStream(MotionStream motionStream,
            string workingDirectoryPath,
            string executablePath,
            MachineDefinition machineDefinition,
            string gCodeFileName,
            string iniFileName,
            string logFilePath)
        {
            // The stream is opened on the calling thread before the worker starts, so an open
            // failure reaches the caller directly.
            if (IsMotionStreamInProgress) throw new InvalidOperationException("Motion stream is already busy");
            motionStream.Open();

            worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += delegate(object sender, DoWorkEventArgs e)
                {
                    // Any compile exception is kept in LastException and logged, and goes no
                    // further, so the end-of-file marker is only written on success and the
                    // completion handler still closes the stream.
                    try
                    {
                        gcodecompilerDriver.compileToMotionStream(
                                workingDirectoryPath,
 								executablePath,
                                motionStream,
                                machineDefinition,
                                gCodeFileName,
                                iniFileName,
                                logFilePath
                            );
                        motionStream.WriteEndOfFile();
                    }
                    catch (Exception exception)
                    {
                        lastException = exception;
                        Log.add(exception);
                    }
                };
            // When the worker is started from the UI thread, BackgroundWorker raises this back on
            // that thread, so Close and the ConditionsChanged handlers run there whether or not
            // compiling succeeded.
            worker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
                {
                    motionStream.Close();
                    OnConditionsChanged("Motion stream completed");
                };
            worker.RunWorkerAsync();
            // Raised right after starting, so commands recompute readiness while the compile is
            // still running.
            OnConditionsChanged("Motion stream started");
        }

        static internal void sendCommand(UsbCommand command)
        {
            sendCommandNoRefresh(command);
            // Status is read 5 ms after the write; the refresh can raise ConditionsChanged or
            // PositionsChanged before sendCommand returns.
            sleepNoLog(5);
            RefreshStatus();
        }

        static internal void sendCommandNoRefresh(UsbCommand command)
        {
            commandSequenceNumber++;
            command.sequenceNumber = commandSequenceNumber;
            // Fields are packed in this order: command code byte, synch, each axis, velocity, loc
            // and sequence number, in a buffer sized to the command endpoint.
            ReversedBuffer buffer = new ReversedBuffer(commandEndpoint.BufferSize);
            buffer.addByte((byte)command.commandCode);
            buffer.addUint(command.synch);
            foreach (int axis in command.axes)
            {
                buffer.addInt(axis);
            }
            buffer.addInt(command.velocity);
            buffer.addUshort(command.loc);
            buffer.addUint(command.sequenceNumber);
            commandEndpoint.write(buffer.ByteArray);
            // BlockWritePrepare is left out of the log; every other command logs six axes.
            if (command.commandCode != UsbCommandEnum.BlockWritePrepare) Log.add(string.Format("USB Send {0} {1} {2} {3} {4} {5} {6} vel {7} loc {8} seq {9}",
                    command.commandCode,
                    command.axes[0],
                    command.axes[1],
                    command.axes[2],
                    command.axes[3],
                    command.axes[4],
                    command.axes[5],
                    command.velocity,
                    command.loc,
                    command.sequenceNumber)
                );
        }

        static internal void sendSimpleCommand(UsbCommandEnum command)
        {
            sendCommand(new UsbCommand(command));
        }

        static internal void sendSimpleCommandNoRefresh(UsbCommandEnum command)
        {
            sendCommandNoRefresh(new UsbCommand(command));
        }

        static internal void sleep(int timeInMilliseconds)
        {
            Log.add(string.Format("sleep {0} milliseconds", timeInMilliseconds));
            sleepNoLog(timeInMilliseconds);
        }

        static internal void sleepNoLog(int timeInMilliseconds)
        {
            Thread.Sleep(timeInMilliseconds);
        }

        static internal void writeNullProgram(int numberOfCommands)
        {
            // Worked case: writeNullProgram(3) stores three no-operation commands from position 0,
            // then an end-of-file marker, and then ends storing.
            SdCardFile.StartWritingAt(0);
            for (int i = 0; i < numberOfCommands; i++)
            {
                SdCardFile.NoOperation();
            }
            SdCardFile.WriteEndOfFile();
            SdCardFile.StopStoring();
        }

        private static void addLoaderStatusToLog(LoaderStatus loaderStatus)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("Firmware loader version ");
            sb.Append(loaderStatus.firmwareLoaderVersion);
            sb.Append(" Installation date ");
            sb.Append(loaderStatus.firmwareLoaderInstallationDate);
            sb.Append(" Serial number ");
            sb.Append(loaderStatus.hardwareSerialNumber);
            sb.Append(" Ack ");
            sb.Append(loaderStatus.ack);
            Log.add(sb.ToString());
        }

        static private void beginFlashConfigurationMode()
        {
            sendSimpleCommandNoRefresh(UsbCommandEnum.StartLoaderMode);
            // The loader status is read only after a 250 ms wait.
            sleep(250);
            RefreshLoaderStatus();
            // Worked range: loader versions 1000 through 1999 pass, while 999 or 2000 throws.
            if ((loaderStatus.firmwareLoaderVersion < 1000) || (loaderStatus.firmwareLoaderVersion >= 2000)) throw new ApplicationException("Firmware system is not responding");
        }

        static private void beginMotionControllerMode()
        {
            sendSimpleCommandNoRefresh(UsbCommandEnum.StartApplicationMode);
            sendCommandNoRefresh(new UsbCommand(UsbCommandEnum.BlockWritePrepare) { loc = 2 });
            sleepNoLog(500);
            RefreshStatus();
            // The firmware version comes from the first status read in application mode, 500 ms
            // after the mode switch.
            firmwareVersionInstalled = Status.firmwareVersion;
            if (firmwareVersionInstalled < FirmwareMinimumVersionRequired)
            {
                firmwareMustBeUpdated = true;
                // The catch swallows close errors and the finally always throws, so the caller
                // gets the version message whether or not close succeeded.
                try
                { device.close(); }
                catch { }
                finally
                { throw new ApplicationException(String.Format("Firmware must be updated to version {0}", FirmwareMinimumVersionRequired)); }
            }
            Log.add("Firmware version " + firmwareVersionInstalled);

            // The USB 1.1 flag is stored on the device before the check, and the connection is
            // then refused the same way as for old firmware.
            device.IsUsb_1_1 = Status.IsUsb_1_1;
            if (device.IsUsb_1_1)
            {
                try
                { device.close(); }
                catch { }
                finally
                { throw new ApplicationException("USB 1.1 Not Yet Supported"); }
            }
        }

        /// <summary>
        /// Used by the status tick: any failure is recorded in LastException, logged, and ends the
        /// connection instead of escaping the timer.
        /// </summary>
        private static void DisconnectOnException(SimpleDelegate code)
        {
            try
            {
                code();
            }
            catch (Exception exception)
            {
                lastException = exception;
                Log.add(exception);
                Disconnect();
            }
        }

        static private void OnConditionsChanged(string detail)
        {
            // With no subscribers, no log context is opened; handlers get a null sender, and the
            // detail only labels the log context.
            if (ConditionsChanged != null) Log.context("OnConditionsChanged " + detail,
                    delegate()
                    {
                        ConditionsChanged(null, new EventArgs());
                    }
                );            
        }

        static public event EventHandler PositionsChanged;

        static private void OnPositionsChanged()
        {
            if (PositionsChanged != null) Log.context("OnPositionsChanged",
                    delegate()
                    {
                        PositionsChanged(null, new EventArgs());
                    }
                );
        }

        static public void ResetHostState()
        {
            // Clearing the flag and then raising ConditionsChanged lets pending runAndThen
            // handlers see the cleared flag at the next IsReadyChanged and drop their code.
            IsRunAndThenActive = false;
            isMomentaryCommandRunning = false;
            OnConditionsChanged("Reset");
        }

        private static void RefreshLoaderStatus()
        {
            loaderStatus = new LoaderStatus();
            ReversedBuffer buffer = new ReversedBuffer(statusEndpoint.BufferSize);
            statusEndpoint.read(buffer.ByteArray);
            loaderStatus.hardwareSerialNumber = buffer.getUInt();
            loaderStatus.firmwareLoaderInstallationDate = buffer.getUInt();
            loaderStatus.firmwareLoaderVersion = buffer.getUInt();
            // These values are read only to move past them to the ack byte, since the block is
            // parsed strictly in order.
            buffer.getUInt();
            buffer.getUInt();
            buffer.getUInt();
            buffer.getUInt();
            buffer.getByte();
            buffer.getByte();
            loaderStatus.ack = (AckEnum)buffer.getByte();
            addLoaderStatusToLog(loaderStatus);
        }

        private static Status RefreshStatus()
        {
            Status status = new Status();
            ReversedBuffer buffer = new ReversedBuffer(statusEndpoint.BufferSize);
            // Fields are read in block order, starting with one signed position for each of the
            // six axes.
            statusEndpoint.read(buffer.ByteArray);
            for (int i = 0; i < MaxNumberOfAxes; i++)
            {
                status.positionsInSteps[i] = buffer.getInt();
            }
            status.synch = buffer.getUInt();
            status.outio = buffer.getByte();
            status.inio = buffer.getByte();
            status.ack = (AckEnum)buffer.getByte();
            status.flags = (StatusFlagsEnum)buffer.getUshort();
            status.range = buffer.getUshort();
            status.Q = buffer.getUshort();
            status.sequenceNumber = buffer.getUInt();
            status.firmwareVersion = buffer.getUshort();
            status.timeInMilliseconds16Bits = buffer.getUshort();
            status.reserved1 = buffer.getByte();
            status.reserved2 = buffer.getByte();
            status.Mode = (ModeEnum)buffer.getByte();
            status.statusMode = (StatusModeEnum)buffer.getByte();
            status.homeSwitches = buffer.getByte();
            status.heartBeatAtLastCommandReceived = buffer.getUshort();
            
            // A first read, or any change in flags, mode, outputs or home switches, counts as a
            // condition change. Status is replaced before the event, so handlers read the new
            // values.
            if (
                (Status == null) ||
                (status.flags != Status.flags) ||
                (status.Mode != Status.Mode) ||
                (status.outio != Status.outio) ||
                (status.homeSwitches != Status.homeSwitches)
            )   {
                Log.add("Status changed: " + status.statusString);
                Status = status;
                OnConditionsChanged("New status");
            }
            else if (
                (Status == null) ||
				(status.positionsInSteps[0] != Status.positionsInSteps[0]) ||
				(status.positionsInSteps[1] != Status.positionsInSteps[1]) ||
				(status.positionsInSteps[2] != Status.positionsInSteps[2]) ||
				(status.positionsInSteps[3] != Status.positionsInSteps[3]) ||
				(status.positionsInSteps[4] != Status.positionsInSteps[4]) ||
				(status.positionsInSteps[5] != Status.positionsInSteps[5])
			)
            {
                // Only positions differ here, so just PositionsChanged is raised; a read that
                // changes both flags and positions raises only ConditionsChanged. Worked case:
                // axis 2 moving from 100 to 120 steps with identical flags ends up here.
                Status = status;
                OnPositionsChanged();
            }
            else
            {
                // An identical status still replaces the stored object, so uncompared fields such
                // as the sequence number stay current.
                Status = status;
            }
            return Status;
        }

        private static void setConnectionState(ConnectionStateEnum state)
        {
            connectionState = state;
            // The poll interval follows the new state before handlers are told of it.
            setTimerInterval();
            OnConditionsChanged("ConnectionState " + state.ToString());
        }

        private static void setTimerInterval()
        {
            // Polling runs every 100 ms while connected and every 1000 ms otherwise.
            statusTimer.Interval = IsConnected ? 100 : 1000;
        }

        private static void simulateHomeSwitches()
        {
            // Positions come from the Status that the same tick has just refreshed.
            if (simulationMode)
            {
                int pins = 0;
                // Each axis gets one input bit, bit a for axis a, shared by all of that axis's
                // home switches.
                int inputMask = 1;
				for (int a = 0; a < MachineDefinition.Axes.Length; a++)
				{
					AxisDefinition axis = MachineDefinition.Axes[a];
					foreach (HomeSwitchDefinition homeSwitch in axis.HomeSwitches)
					{
						int step = Status.positionsInSteps[a];
						// Worked case: a switch at 10 mm on an axis of 200 steps per mm gives step
						// 2000. With a positive combined direction, the bit is set from position
						// 2000 upward; with a negative one, from 2000 downward. The product is
						// truncated toward zero.
						int homeSwitchStep = (int)(homeSwitch.PositionInMm * axis.StepSizeInStepsPerMm);
						int direction = axis.SignStepSizeInStepsPerMm * (homeSwitch.DirectionOfMotion == DirectionEnum.Positive ? 1 : -1);
						if (direction > 0)
						{
							if (step >= homeSwitchStep) pins |= inputMask;
						}
						else
						{
							if (step <= homeSwitchStep) pins |= inputMask;
						}
					}
					inputMask <<= 1;
				}
                // The simulated input command is sent only when the pin pattern changes, to avoid
                // a USB command on every tick. It is the library's own, so a running sequence
                // does not hold it back.
                if (pins != simulatedHomeSwitchPins)
                {
                    simulatedHomeSwitchPins = pins;
                    // Setting IsPartOfRunAndThen in the initializer calls the readiness handler
                    // again before run checks IsReady.
                    new SetSimulatedInput()
                    {
                        IsPartOfRunAndThen = true,
                        HomeMask = -1,
                        HomePins = simulatedHomeSwitchPins
                    }.run();
                }
            }
        }

        static public bool StatusTimerEnabled
        {
			get
			{
				return statusTimer.Enabled;
			}
			set
			{
				// The interval is reapplied after enabling, so it matches the current connection
				// state.
				statusTimer.Enabled = value;
                setTimerInterval();
			}
		}

		static public string StatusSummary
		{
			get
			{
				if (IsConnected)
				{
                    // The card message applies only in motion controller mode with SD enabled; in
                    // flash configuration mode the summary reports operational.
                    if (IsConnectedToMotionController && IsSdEnabled && !Status.IsSdCardPresent)
                    {
                        return "Please insert an SD card into the ncPod";
                    }
					return "The ncPod is connected and operational";
				}
				else
				{
					return "Please check ncPod power and USB cable";
				}
			}
		}

		private static void statusTimer_Tick(object sender, EventArgs e)
		{
			Log.context(
				"statusTimer_Tick",
				delegate()
				{
					if (IsConnected)
					{
						// Errors during a poll disconnect through DisconnectOnException instead of
						// escaping the timer tick.
						DisconnectOnException(
							delegate()
							{
								RefreshStatus();
                                simulateHomeSwitches();
							}
						);
					}
					else
					{
						// While disconnected, every tick, about once a second, still raises
						// ConditionsChanged so commands keep recomputing readiness.
						OnConditionsChanged("Disconnected");
					}
				}
			);
		}
	}
}
