/*
 * Sends ImmediateContinue. It is enabled only while the application is enabled and ncPod reports
 * that immediate motion is ready to continue.
 */
using System;
using System.ComponentModel;

namespace TormeNix.ncPod
{
	[TypeConverter(typeof(CommandConverter))]
	public class MoveContinue: Command
	{
		protected override void doRun()
		{
			ncPod.sendSimpleCommand(UsbCommandEnum.ImmediateContinue);
		}

		protected override void ncPod_ConditionsChanged(Object sender, EventArgs e)
		{
			SetIsReady(ApplicationEnabled && ncPod.IsImmediateMotionReadyToContinue);
		}
	}
}
