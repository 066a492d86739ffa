/*
 * Sends ResetEmergencyStopPinLatch with no parameters. It is enabled whenever the application is
 * enabled and the motion controller is connected.
 */
using System;
using System.ComponentModel;

namespace TormeNix.ncPod
{
	[TypeConverter(typeof(CommandConverter))]
	public class ResetEmergencyStopPinLatch: Command
	{
		protected override void doRun()
		{
			ncPod.sendSimpleCommand(UsbCommandEnum.ResetEmergencyStopPinLatch);
		}

		protected override void ncPod_ConditionsChanged(Object sender, EventArgs e)
		{
			SetIsReady(ApplicationEnabled && ncPod.IsConnectedToMotionController);
		}
	}
}
