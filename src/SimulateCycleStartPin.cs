/*
 * Pulses the cycle start input through a SetSimulatedInput. It first runs that input with the
 * CycleStart bit set in both mask and pins, then waits via ncPod.sleep(100). It then runs the
 * input again with the pins cleared and the mask kept.
 */
using System;
using System.ComponentModel;

namespace TormeNix.ncPod
{
	[TypeConverter(typeof(CommandConverter))]
	public class SimulateCycleStartPin: Command
	{
		protected override void doRun()
		{
			SetSimulatedInput input = new SetSimulatedInput();
			input.HomeMask = 0;
			input.InputMask = (int)InputPinsMask.CycleStart;
			input.InputPins = (int)InputPinsMask.CycleStart;
			input.run();
			ncPod.sleep(100);
			input.InputPins = 0;
			input.run();
		}

		protected override void ncPod_ConditionsChanged(Object sender, EventArgs e)
		{
			this.SetIsReady(ApplicationEnabled && ncPod.IsConnectedToMotionController);
		}
	}
}
