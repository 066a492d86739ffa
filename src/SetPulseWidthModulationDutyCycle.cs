/*
 * Sends SetPwmOutput with the duty cycle in loc, narrowed to ushort, so 40 is sent as 40. It
 * defaults to 1 and is enabled while the controller is connected.
 */
using System;
using System.ComponentModel;

namespace TormeNix.ncPod
{
	[TypeConverter(typeof(CommandConverter))]
	public class SetPulseWidthModulationDutyCycle: Command
	{
		private int dutyCycleInPercent;
		
		public SetPulseWidthModulationDutyCycle()
		{
			this.dutyCycleInPercent = 1;
		}

		public int DutyCycleInPercent
		{
			get { return dutyCycleInPercent; }
			set { dutyCycleInPercent = value; OnPropertyChanged("DutyCycleInPercent"); }
		}
		
		protected override void doRun()
		{
			UsbCommand command = new UsbCommand(UsbCommandEnum.SetPwmOutput);
			command.loc = (ushort)dutyCycleInPercent;
			ncPod.sendCommand(command);
		}

		protected override void ncPod_ConditionsChanged(Object sender, EventArgs e)
		{
			SetIsReady(ApplicationEnabled && ncPod.IsConnectedToMotionController);
		}
	}
}
