/*
 * Starts a new SdCardFile running at 0. It is enabled only while ncPod reports the SD run ready to
 * start.
 */
using System;
using System.ComponentModel;

namespace TormeNix.ncPod
{
	[TypeConverter(typeof(CommandConverter))]
	public class SdRun: Command
	{
		protected override void doRun()
		{
			new SdCardFile().StartRunningAt(0);
		}

		protected override void ncPod_ConditionsChanged(Object sender, EventArgs e)
		{
			SetIsReady(ApplicationEnabled && ncPod.IsSdReadyToStart);
		}
	}
}
