/*
 * Sends SetPauseContinueAcceleration with the time, counted in the property's units, placed
 * unchanged in the velocity field. It is enabled while the controller is connected.
 */
using System;
using System.ComponentModel;

namespace TormeNix.ncPod
{
	[TypeConverter(typeof(CommandConverter))]
	public class SetPauseContinueTime: Command
	{
		private int timeInUnitsOf100Milliseconds;

		public SetPauseContinueTime()
		{
			// Defaults to 1 unit; the setter accepts any int.
			this.timeInUnitsOf100Milliseconds = 1;
		}

		public int TimeInUnitsOf100Milliseconds
		{
			get { return timeInUnitsOf100Milliseconds; }
			set { timeInUnitsOf100Milliseconds = value; OnPropertyChanged("TimeInUnitsOf100Milliseconds"); }
		}
		
		protected override void doRun()
		{
			UsbCommand command = new UsbCommand(UsbCommandEnum.SetPauseContinueAcceleration);
			command.velocity = timeInUnitsOf100Milliseconds;
			ncPod.sendCommand(command);
		}

		protected override void ncPod_ConditionsChanged(Object sender, EventArgs e)
		{
			SetIsReady(ApplicationEnabled && ncPod.IsConnectedToMotionController);
		}
	}
}
