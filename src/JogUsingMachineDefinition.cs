/*
 * Jogs a single axis in one direction while held. The command is momentary, so doRun starts a long
 * relative move and doStop sends MoveStop. Both keep ncPod.IsMomentaryCommandRunning in step with
 * the motion, and the speed comes from the axis's own maximum velocity.
 */
using System;
using System.ComponentModel;

namespace TormeNix.ncPod
{
	[TypeConverter(typeof(CommandConverter))]
	public class JogUsingMachineDefinition: Command
	{
		private AxisEnum axis;
		private DirectionEnum direction;
		private int percentOfMaxVelocity;

		public AxisEnum Axis
		{
			get { return axis; }
			set { axis = value; OnPropertyChanged("Axis"); }
		}

		public DirectionEnum Direction
		{
			get { return direction; }
			set { direction = value; OnPropertyChanged("Direction"); }
		}

		public override Boolean IsMomentary
		{
			get { return true; }
		}
		
		public JogUsingMachineDefinition()
		{
			axis = AxisEnum.X;
			direction = DirectionEnum.Positive;
			percentOfMaxVelocity = 100;
		}

		public int PercentOfMaxVelocity
		{
			get { return percentOfMaxVelocity; }
			set { percentOfMaxVelocity = value; OnPropertyChanged("PercentOfMaxVelocity"); }
		}

		public override string Text
		{
			get
			{
				System.Text.StringBuilder label = new System.Text.StringBuilder();
				label.Append("Jog ");
				label.Append(axis.ToString());
				label.Append(direction == DirectionEnum.Positive ? '+' : '-');
				return label.ToString();
			}
		}

		protected override void doRun()
		{
			if(PercentOfMaxVelocity < 1) { throw new ArgumentOutOfRangeException("PercentOfMaxVelocity must be >= 1"); }

			AxisDefinition definition = ncPod.MachineDefinition.Axes[(int)axis];
			UsbCommand command = new UsbCommand(UsbCommandEnum.MoveLinearJogRelative);
			// The move length is twice the axis length in steps, signed by the direction and by
			// SignStepSizeInStepsPerMm; a length of 5000 with Negative and a sign of 1 gives
			// -10000.
			command.axes[(int)axis] = (definition.SignStepSizeInStepsPerMm * (direction == DirectionEnum.Positive ? 1 : -1)) * 2 * definition.LengthInSteps;

			// 50 percent of an axis maximum of 3000 gives 1500 steps per second.
			command.VelocityInStepsPerSecond = (int)(PercentOfMaxVelocity / 100.0 * definition.MaxVelocityInStepsPerSecond);
			// The flag is set before sending, so it is already true when the command goes out;
			// doStop clears it only after MoveStop has been sent.
			ncPod.IsMomentaryCommandRunning = true;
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
