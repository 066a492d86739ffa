/*
 * Turns Mode into one of two commands. Disabled sends DisableEmergencyStopSwitch with no
 * parameters. Any other mode sends EnableEmergencyStopSwitch, with xAxis 1 for NormallyOpen and 0
 * otherwise.
 */
using System;
using System.ComponentModel;

namespace TormeNix.ncPod
{
	[TypeConverter(typeof(CommandConverter))]
	public class SetEmergencyStopPinFeatures: Command
	{
		private EmergencyStopPinModeEnum mode;

		public EmergencyStopPinModeEnum Mode
		{
			get { return mode; }
			set { mode = value; OnPropertyChanged("Mode"); }
		}

		public SetEmergencyStopPinFeatures()
		{
			// Starts Disabled, so running it unchanged sends DisableEmergencyStopSwitch.
			Mode = EmergencyStopPinModeEnum.Disabled;
		}

		protected override void doRun()
		{
			UsbCommand command;
			if(Mode == EmergencyStopPinModeEnum.Disabled)
			{
				command = new UsbCommand(UsbCommandEnum.DisableEmergencyStopSwitch);
			}
			else
			{
				command = new UsbCommand(UsbCommandEnum.EnableEmergencyStopSwitch);
				command.xAxis = (Mode == EmergencyStopPinModeEnum.NormallyOpen ? 1 : 0);
			}
			ncPod.sendCommand(command);
		}

		protected override void ncPod_ConditionsChanged(Object sender, EventArgs e)
		{
			SetIsReady(ApplicationEnabled && ncPod.IsConnectedToMotionController);
		}
	}
}
