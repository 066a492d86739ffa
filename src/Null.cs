/*
 * Does nothing when run, and is ready whenever the application is enabled, whatever the
 * controller's state.
 */
using System;
using System.ComponentModel;

namespace TormeNix.ncPod
{
	[TypeConverter(typeof(CommandConverter))]
	public class Null: Command
	{
		protected override void doRun()
		{
		}

		protected override void ncPod_ConditionsChanged(Object sender, EventArgs e)
		{
			SetIsReady(ApplicationEnabled);
		}
	}
}
