/*
 * Moves one axis by a distance in millimetres, converting it to steps with the axis's step size.
 * The speed is a percentage of that axis's maximum velocity. The command is enabled only while
 * immediate motion can start.
 */
using System;
using System.ComponentModel;

namespace TormeNix.ncPod
{
	[TypeConverter(typeof(CommandConverter))]
	public class MoveUsingMachineDefinition: Command
	{
		private AxisEnum axis;
		private double distanceInMm;
		private int percentOfMaxVelocity;

		public AxisEnum Axis
		{
			get { return axis; }
			set { axis = value; OnPropertyChanged("Axis"); }
		}

		public double DistanceInMm
		{
			get { return distanceInMm; }
			set { distanceInMm = value; OnPropertyChanged("DistanceInMm"); }
		}
		
		public MoveUsingMachineDefinition()
		{
			axis = AxisEnum.X;
			DistanceInMm = 0;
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
				label.Append("Move ");
				label.Append(axis.ToString());
				// Zero is not greater than zero, so a 0 mm move is labelled with '-', as in "Move
				// X-".
				label.Append(distanceInMm > 0 ? '+' : '-');
				return label.ToString();
			}
		}

		/// <summary>
		/// Sent as MoveLinearRelative, so DistanceInMm is an offset from the current position.
		/// </summary>
		protected override void doRun()
		{
			// This is checked only when the command runs; the constructor's default of 100 passes.
			if(PercentOfMaxVelocity < 1) { throw new ArgumentOutOfRangeException("PercentOfMaxVelocity must be >= 1"); }

			AxisDefinition definition = ncPod.MachineDefinition.Axes[(int)axis];
			UsbCommand command = new UsbCommand(UsbCommandEnum.MoveLinearRelative);
			// The cast truncates toward zero: 2.5 mm at 400 steps per mm gives 1000 steps, and
			// 0.001 mm gives 0.4, which is sent as 0.
			command.axes[(int)axis] = (int)(distanceInMm * definition.StepSizeInStepsPerMm);
			command.VelocityInStepsPerSecond = (int)(PercentOfMaxVelocity / 100.0 * definition.MaxVelocityInStepsPerSecond);
			ncPod.sendCommand(command);
		}

		protected override void ncPod_ConditionsChanged(Object sender, EventArgs e)
		{
			SetIsReady(ApplicationEnabled && ncPod.IsImmediateMotionReadyToStart);
		}
	}
}
