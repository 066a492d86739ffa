/*
 * Sends MoveStop. It uses the same readiness test as MovePause: the application is enabled and
 * immediate motion is ready to pause.
 */
using System;
using System.ComponentModel;

namespace TormeNix.ncPod
{
	[TypeConverter(typeof(CommandConverter))]
	public class MoveStop: Command
	{
		protected override void doRun()
		{
			ncPod.sendSimpleCommand(UsbCommandEnum.MoveStop);
		}
		
		protected override void ncPod_ConditionsChanged(Object sender, EventArgs e)
		{
			SetIsReady(ApplicationEnabled && ncPod.IsImmediateMotionReadyToPause);
		}
	}
}
