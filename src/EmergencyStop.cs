/*
 * A command that clears host-side sequence state and then sends the emergency stop over USB; it
 * stays ready while a run-and-then sequence holds other commands back.
 */
using System;
using System.ComponentModel;

namespace TormeNix.ncPod
{
    [TypeConverterAttribute(typeof(CommandConverter))]
    public class EmergencyStop : Command
    {
        protected override void doRun()
        {
            // The host reset happens even when not connected, so pending runAndThen handlers drop
            // their code at the next readiness report.
            ncPod.ResetHostState();
            if (ncPod.IsConnectedToMotionController)
			{
				ncPod.sendSimpleCommand(UsbCommandEnum.EmergencyStop);
			}
        }

        protected override bool IsEmergencyStop
        {
            get
            {
                return true;
            }
        }

        protected override void ncPod_ConditionsChanged(object sender, EventArgs e)
        {
            SetIsReady(
                ApplicationEnabled &&
                TormeNix.ncPod.ncPod.IsConnectedToMotionController);
        }
    }
}
