/*
 * Sends ImmediatePause. It is enabled only while the application is enabled and ncPod reports that
 * immediate motion is ready to pause.
 */
using System;
using System.ComponentModel;

namespace TormeNix.ncPod
{
	[TypeConverter(typeof(CommandConverter))]
	public class MovePause: Command
	{
		protected override void doRun()
		{
			ncPod.sendSimpleCommand(UsbCommandEnum.ImmediatePause);
		}

		protected override void ncPod_ConditionsChanged(Object sender, EventArgs e)
		{
			SetIsReady(ApplicationEnabled && ncPod.IsImmediateMotionReadyToPause);
		}
	}
}
