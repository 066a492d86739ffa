/*
 * Sends SetHomeSwitchPolarity with loc 1 when the home switch's normal state is Open, and 0 for
 * any other state. It defaults to Open and is enabled while the controller is connected.
 */
using System;
using System.ComponentModel;

namespace TormeNix.ncPod
{
	[TypeConverter(typeof(CommandConverter))]
	public class SetHomeSwitchPolarity: Command
	{
		private SwitchState normalState;

		public SetHomeSwitchPolarity()
		{
			this.normalState = SwitchState.Open;
		}

		public SwitchState NormalState
		{
			get { return normalState; }
			set { normalState = value; OnPropertyChanged("NormalState"); }
		}

		protected override void doRun()
		{
			UsbCommand command = new UsbCommand(UsbCommandEnum.SetHomeSwitchPolarity);
			command.loc = (ushort)(normalState == SwitchState.Open ? 1 : 0);
			ncPod.sendCommand(command);
		}

		protected override void ncPod_ConditionsChanged(Object sender, EventArgs e)
		{
			this.SetIsReady(ApplicationEnabled && ncPod.IsConnectedToMotionController);
		}
	}
}
