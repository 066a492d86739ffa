/*
 * A configurable motion button that keeps one UsbCommand for its whole life. The axis properties
 * and StepsPerSecond write straight into that command, and doRun only picks its command code and
 * loc from Function before sending it. Home, Jog, Move and Probe share the same axis values and
 * velocity, and MoveOrProbeIsAbsolute chooses between the absolute and relative codes for Move and
 * Probe. A momentary Jog sets ncPod.IsMomentaryCommandRunning on run, and doStop clears it after
 * sending MoveStop.
 */
using System;
using System.ComponentModel;

namespace TormeNix.ncPod
{
	[TypeConverter(typeof(CommandConverter))]
	public class Move: Command
	{
		/// <summary>
		/// Built once in the constructor and reused by every run, so values set through the
		/// properties persist between runs.
		/// </summary>
		protected UsbCommand command;
		private MoveFunctionEnum function;
		private HomeDecelerationEnum homeDeceleration;
		private JogButtonStyleEnum jogButtonStyle;
		private Boolean moveOrProbeIsAbsolute;
		private SwitchState probeSwitchNormalState;

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int[] Axes
		{
			get { return command.axes; }
			set { command.axes = value; }
		}

		public int AxisX
		{
			get { return command.xAxis; }
			set { command.xAxis = value; OnPropertyChanged("AxisX");}
		}

		public int AxisY
		{
			get { return command.yAxis; }
			set { command.yAxis = value; OnPropertyChanged("AxisY"); }
		}

		public int AxisZ
		{
			get { return command.zAxis; }
			set { command.zAxis = value; OnPropertyChanged("AxisZ"); }
		}

		public int AxisA
		{
			get { return command.aAxis; }
			set { command.aAxis = value; OnPropertyChanged("AxisA"); }
		}

		public int AxisB
		{
			get { return command.bAxis; }
			set { command.bAxis = value; OnPropertyChanged("AxisB"); }
		}

		public int AxisC
		{
			get { return command.cAxis; }
			set { command.cAxis = value; OnPropertyChanged("AxisC");}
		}

		public HomeDecelerationEnum HomeDeceleration
		{
			get { return homeDeceleration; }
			set { homeDeceleration = value; OnPropertyChanged("HomeDeceleration"); }
		}

		public override Boolean IsMomentary
		{
			get
			{
				// Only a Jog in Momentary style counts as momentary; a Jog in any other style, and
				// every other function, does not.
				return function == MoveFunctionEnum.Jog && jogButtonStyle == JogButtonStyleEnum.Momentary;
			}
		}
		
		public JogButtonStyleEnum JogButtonStyle
		{
			get { return jogButtonStyle; }
			set { jogButtonStyle = value; OnPropertyChanged("JogButtonStyle"); }
		}

		public MoveFunctionEnum Function
		{
			get { return function; }
			set
			{
				function = value;
				OnPropertyChanged("Function");
			}
		}
		
		public Move()
		{
			// The initial MoveLinearAbsolute code is replaced in doRun by one chosen from
			// Function.
			command = new UsbCommand(UsbCommandEnum.MoveLinearAbsolute);
			function = MoveFunctionEnum.Jog;
			moveOrProbeIsAbsolute = false;
			jogButtonStyle = JogButtonStyleEnum.Momentary;
		}

		public Boolean MoveOrProbeIsAbsolute
		{
			get { return moveOrProbeIsAbsolute; }
			set { moveOrProbeIsAbsolute = value; OnPropertyChanged("MoveOrProbeIsAbsolute"); }
		}
		
		public SwitchState ProbeSwitchNormalState
		{
			get { return probeSwitchNormalState; }
			set { probeSwitchNormalState = value; OnPropertyChanged("ProbeSwitchNormalState"); }
		}

		public int StepsPerSecond
		{
			// The getter reads the raw velocity field, while the setter goes through
			// VelocityInStepsPerSecond.
			get { return command.velocity; }
			set { command.VelocityInStepsPerSecond = value; OnPropertyChanged("StepsPerSecond"); }
		}

		public override String Text
		{
			get
			{
				System.Text.StringBuilder label = new System.Text.StringBuilder();
				String[] names = { "X", "Y", "Z", "A", "B", "C" };
				for(int axis = 0; axis < ncPod.MaxNumberOfAxes; axis++)
				{
					// Zero axes are left out, so Function Move with axes 100, 0 and -50 gives
					// "Move X+Z-"; with all axes zero, the label is the function name followed by
					// a trailing space.
					if(Axes[axis] != 0)
					{
						label.Append(names[axis]);
						label.Append(Axes[axis] >= 0 ? '+' : '-');
					}
				}
				return String.Format("{0} {1}", function, label.ToString());
			}
		}

		protected override void doRun()
		{
			// Zero or negative velocity throws before a code is chosen or anything is sent.
			if(StepsPerSecond <= 0) { throw new ArgumentOutOfRangeException("StepsPerSecondPerSecond must be >= 1"); }

			switch(function)
			{
				case MoveFunctionEnum.Home:
					command.commandCode = UsbCommandEnum.MoveToHomeInterpolated;
					// As in HomeUsingMachineDefinition, Hard maps to loc 1 and any other value to
					// 0.
					command.loc = (ushort)(homeDeceleration != HomeDecelerationEnum.Hard ? 0 : 1);
					break;
				case MoveFunctionEnum.Jog:
					command.commandCode = UsbCommandEnum.MoveLinearJogRelative;
					// Only the momentary jog sets the running flag; other styles send the same
					// relative jog without it.
					if(jogButtonStyle == JogButtonStyleEnum.Momentary) { ncPod.IsMomentaryCommandRunning = true; }
					break;
				case MoveFunctionEnum.Move:
					command.commandCode = moveOrProbeIsAbsolute ? UsbCommandEnum.MoveLinearAbsolute : UsbCommandEnum.MoveLinearRelative;
					break;
				case MoveFunctionEnum.Probe:
					command.commandCode = moveOrProbeIsAbsolute ? UsbCommandEnum.MoveProbeAbsolute : UsbCommandEnum.MoveProbeRelative;
					// A normally open probe switch is sent as loc 2, and any other state as 1.
					command.loc = (ushort)(probeSwitchNormalState == SwitchState.Open ? 2 : 1);
					break;
			}
			ncPod.sendCommand(command);
		}

		protected override void doStop()
		{
			UsbCommand command = new UsbCommand(UsbCommandEnum.MoveStop);
			ncPod.sendCommand(command);
			ncPod.IsMomentaryCommandRunning = false;
		}

		protected override void ncPod_ConditionsChanged(Object sender, EventArgs e)
		{
			SetIsReady(ApplicationEnabled && ncPod.IsImmediateMotionReadyToStart);
		}
	}
}
