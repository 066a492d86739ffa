/*
 * Sends SdContinue. It is enabled only while the application is enabled and ncPod reports the SD
 * run ready to continue.
 */
using System;
using System.ComponentModel;

namespace TormeNix.ncPod
{
	[TypeConverter(typeof(CommandConverter))]
	public class SdContinue: Command
	{
		protected override void doRun()
		{
			ncPod.sendSimpleCommand(UsbCommandEnum.SdContinue);
		}

		protected override void ncPod_ConditionsChanged(Object sender, EventArgs e)
		{
			SetIsReady(ApplicationEnabled && ncPod.IsSdReadyToContinue);
		}
	}
}
