/*
 * Sends a SetCoordinates command built from one reusable UsbCommand, whose axes and loc are edited
 * through the properties; Mask is loc. Each run first takes a snapshot of the current positions
 * from ncPod.Status into PreviousAxes. Callers can then read what the positions were just before
 * the latest run.
 */
using System;
using System.ComponentModel;

namespace TormeNix.ncPod
{
	[TypeConverter(typeof(CommandConverter))]
	public class SetCoordinates: Command
	{
		protected UsbCommand command;
		/// <summary>
		/// Null until the first run; after that, it holds the positions taken at the start of the
		/// latest run.
		/// </summary>
		private int[] previousAxes;
		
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
			set { command.xAxis = value; OnPropertyChanged("AxisX"); }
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
			set { command.cAxis = value; OnPropertyChanged("AxisC"); }
		}

		public UInt16 Mask
		{
			get { return command.loc; }
			set { command.loc = value; OnPropertyChanged("Mask"); }
		}
		
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public int[] PreviousAxes
		{
			get { return previousAxes; }
		}
		
		public SetCoordinates()
		{
			command = new UsbCommand(UsbCommandEnum.SetCoordinates);
		}

		protected override void doRun()
		{
			// Cloned so that later status updates to positionsInSteps do not change the snapshot,
			// and taken before the command is sent.
			previousAxes = (int[])ncPod.Status.positionsInSteps.Clone();
			ncPod.sendCommand(command);
		}

		protected override void ncPod_ConditionsChanged(Object sender, EventArgs e)
		{
			SetIsReady(ApplicationEnabled && ncPod.IsImmediateMotionReadyToStart);
		}
	}
}
