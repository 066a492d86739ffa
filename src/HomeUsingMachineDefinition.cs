/*
 * Homes any chosen set of axes at once by driving each one toward its chosen end. Each axis slot
 * holds Positive, Negative or NotUsed. doRun turns the used slots into one MoveToHomeInterpolated
 * command: an axis's target is twice its length in steps, signed by its direction, and the speed
 * is a percentage of the machine's maximum. Text builds the button label from the same slots.
 * ncPod_ConditionsChanged enables the command only while immediate motion can start.
 */
using System;
using System.ComponentModel;

namespace TormeNix.ncPod
{
	[TypeConverter(typeof(CommandConverter))]
	public class HomeUsingMachineDefinition: Command
	{
		/// <summary>
		/// One slot per axis, sized to ncPod.MaxNumberOfAxes in the constructor; AxisX to AxisC
		/// read and write slots 0 to 5.
		/// </summary>
		private DirectionOrNotUsedEnum[] axes;
		private HomeDecelerationEnum decelerationStyle;
		private int percentOfMaxVelocity;
		
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public DirectionOrNotUsedEnum[] Axes
		{
			get { return axes; }
			set { axes = value; }
		}

		public DirectionOrNotUsedEnum AxisX
		{
			get { return Axes[0]; }
			set { Axes[0] = value; OnPropertyChanged("AxisX"); }
		}

		public DirectionOrNotUsedEnum AxisY
		{
			get { return Axes[1]; }
			set { Axes[1] = value; OnPropertyChanged("AxisY"); }
		}

		public DirectionOrNotUsedEnum AxisZ
		{
			get { return Axes[2]; }
			set { Axes[2] = value; OnPropertyChanged("AxisZ"); }
		}

		public DirectionOrNotUsedEnum AxisA
		{
			get { return Axes[3]; }
			set { Axes[3] = value; OnPropertyChanged("AxisA"); }
		}

		public DirectionOrNotUsedEnum AxisB
		{
			get { return Axes[4]; }
			set { Axes[4] = value; OnPropertyChanged("AxisB"); }
		}

		public DirectionOrNotUsedEnum AxisC
		{
			get { return Axes[5]; }
			set { Axes[5] = value; OnPropertyChanged("AxisC"); }
		}

		public HomeDecelerationEnum DecelerationStyle
		{
			get { return decelerationStyle; }
			set { decelerationStyle = value; OnPropertyChanged("DecelerationStyle"); }
		}
		
		public HomeUsingMachineDefinition()
		{
			axes = new DirectionOrNotUsedEnum[ncPod.MaxNumberOfAxes];
		}

		public int PercentOfMaxVelocity
		{
			get { return percentOfMaxVelocity; }
			set { percentOfMaxVelocity = value; OnPropertyChanged("PercentOfMaxVelocity"); }
		}

		public override String Text
		{
			get
			{
				System.Text.StringBuilder label = new System.Text.StringBuilder();
				label.Append("Home ");
				// Only used axes are labelled: X Positive, Z Negative and the rest NotUsed gives
				// "Home X+Z-", and all NotUsed gives just "Home ".
				String[] names = { "X", "Y", "Z", "A", "B", "C" };
				for(int axis = 0; axis < ncPod.MaxNumberOfAxes; axis++)
				{
					if(Axes[axis] != DirectionOrNotUsedEnum.NotUsed)
					{
						label.Append(names[axis]);
						label.Append(Axes[axis] == DirectionOrNotUsedEnum.Positive ? '+' : '-');
					}
				}
				return label.ToString();
			}
		}

		protected override void doRun()
		{
			// The value is checked only when the command runs, so zero or a negative is reported
			// then and not when it is set.
			if(PercentOfMaxVelocity < 1) { throw new ArgumentOutOfRangeException("PercentOfMaxVelocity must be >= 1"); }

			UsbCommand command = new UsbCommand(UsbCommandEnum.MoveToHomeInterpolated);
			// Only the machine's own axes are read; the others stay 0, as NotUsed sends them.
			for(int axis = 0; axis < ncPod.MachineDefinition.NumberOfAxes; axis++)
			{
				AxisDefinition definition = ncPod.MachineDefinition.Axes[axis];
				switch(axes[axis])
				{
					case DirectionOrNotUsedEnum.NotUsed:
						command.axes[axis] = 0;
						break;
					case DirectionOrNotUsedEnum.Positive:
						// The target is twice the axis length in steps, times
						// SignStepSizeInStepsPerMm; with that at 1 and a length of 10000 steps,
						// Positive sends 20000 and Negative sends -20000.
						command.axes[axis] = definition.SignStepSizeInStepsPerMm * 2 * definition.LengthInSteps;
						break;
					case DirectionOrNotUsedEnum.Negative:
						command.axes[axis] = - definition.SignStepSizeInStepsPerMm * 2 * definition.LengthInSteps;
						break;
				}
			}
			// This scales the whole machine's maximum velocity, not a per-axis one: 25 percent of
			// 8000 steps per second gives 2000.
			command.VelocityInStepsPerSecond = (int)((PercentOfMaxVelocity / 100.0) * ncPod.MachineDefinition.MaxVelocityInStepsPerSecond);
			// Any deceleration style other than Hard is sent as 0, Hard as 1.
			command.loc = (ushort)(decelerationStyle != HomeDecelerationEnum.Hard ? 0 : 1);
			ncPod.sendCommand(command);
		}

		protected override void ncPod_ConditionsChanged(Object sender, EventArgs e)
		{
			SetIsReady(ApplicationEnabled && ncPod.IsImmediateMotionReadyToStart);
		}
	}
}
