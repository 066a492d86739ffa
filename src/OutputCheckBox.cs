/*
 * A check box that drives a SetOutputPins command. Each change of Checked passes the new state to
 * the command together with the Mask, then runs the command at once. The box's Enabled follows the
 * command's IsReady, except while ncPod reports a momentary command running. Disposal unhooks and
 * detaches the command.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace TormeNix.ncPod
{
    public class OutputCheckBox : CheckBox
    {
        private SetOutputPins command;

        [Category("ncPod")]
        public int Mask {
            get { return command.Mask; }
            set { command.Mask = value; }
        }

        public OutputCheckBox()
        {
            AutoSize = true;

            command = new SetOutputPins();

            // Readiness is read once here; later changes arrive only through IsReadyChanged.
            Enabled = command.IsReady;

            command.IsReadyChanged += command_IsReadyChanged;
        }

        protected override void Dispose(bool disposing)
        {
            // The command is unhooked and detached, so the controller's static event no longer
            // reaches this check box once it is gone.
            if (disposing)
            {
                command.IsReadyChanged -= command_IsReadyChanged;
                command.DetachFromNcPod();
            }
            base.Dispose(disposing);
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            command.SetPinsAsMasked(Checked);
            command.run();

            base.OnCheckedChanged(e);
        }

        void command_IsReadyChanged(object sender, EventArgs e)
        {
            if (!ncPod.IsMomentaryCommandRunning)
            {
                Enabled = command.IsReady;
            }
        }
    }
}
