/*
 * Sends EnableCycleStartPin with two flags as 1 or 0: PinEnabled in xAxis and Repeat in yAxis. Its
 * property setters only store the value. The command is enabled whenever the application is
 * enabled and the controller is connected.
 */
using System;
using System.ComponentModel;

namespace TormeNix.ncPod
{
	[TypeConverter(typeof(CommandConverter))]
	public class SetCycleStartPinFeatures: Command
	{
		private Boolean pinEnabled;
		private Boolean repeat;

		public Boolean PinEnabled
		{
			get { return pinEnabled; }
			set
			{
				pinEnabled = value;
			}
		}

		public Boolean Repeat
		{
			get { return repeat; }
			set
			{
				repeat = value;
			}
		}

		protected override void doRun()
		{
			UsbCommand command = new UsbCommand(UsbCommandEnum.EnableCycleStartPin);
			command.xAxis = (PinEnabled ? 1 : 0);
			command.yAxis = (Repeat ? 1 : 0);
			ncPod.sendCommand(command);
		}

		protected override void ncPod_ConditionsChanged(Object sender, EventArgs e)
		{
			SetIsReady(ApplicationEnabled && ncPod.IsConnectedToMotionController);
		}
	}
}
