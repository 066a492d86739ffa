/*
 * A Windows Forms button that runs a Command object. A non-momentary command runs on click, but
 * only after its GetParameters call returns true. A momentary command runs on mouse down and stops
 * on mouse up. The button follows the command's events: it copies IsReady into Enabled and, when
 * TextCopiedFromCommandText is set, copies the command's Text into its own. Setting the Command
 * property unhooks and detaches the previous command before it hooks the new one, and disposal
 * clears the property the same way.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

using Microsoft.Win32;

namespace TormeNix.ncPod
{
    public class CommandButton : Button
    {
        private Command command;

        /// <summary>
        /// Off by default, so a button keeps its own Text until this is turned on.
        /// </summary>
        private bool textCopiedFromCommandText = false;

        [RefreshProperties(RefreshProperties.All)]
        [Category("ncPod")]
        public Command Command
        {
            get { return command; }
            set
            {
                if (command != null)
                {
                    command.PropertyChanged -= command_PropertyChanged;
                    command.IsReadyChanged -= command_IsReadyChanged;
                    command.DetachFromNcPod();
                }

                command = value;

                if (command != null)
                {
                    Enabled = command.IsReady;

                    command.PropertyChanged += command_PropertyChanged;
                    // Called by hand with null event args so the text syncs at once instead of
                    // waiting for the command's first change.
                    command_PropertyChanged(command, null);

                    command.IsReadyChanged += command_IsReadyChanged;

                    updateText();
                }
            }
        }

        public CommandButton()
        {
            // Starting with a Null command gives IsCommandReady and the click and mouse handlers
            // an object to dereference from construction onward.
            Command = new Null();

            if (DesignMode)
            {
                AutoSize = true;
                AutoSizeMode = AutoSizeMode.GrowAndShrink;
                TextCopiedFromCommandText = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The command is unhooked and detached, so the controller's static event no longer
            // reaches this button once it is gone.
            if (disposing) Command = null;
            base.Dispose(disposing);
        }

        [Browsable(false)]
        public bool IsCommandReady
        {
            get { return Command.IsReady; }
        }

        [Category("Appearance")]
        [RefreshProperties(RefreshProperties.All)]
        public bool TextCopiedFromCommandText
        {
            get { return textCopiedFromCommandText; }
            set
            {
                textCopiedFromCommandText = value;
                updateText();
            }
        }

        protected override void OnClick(EventArgs e)
        {
            // Momentary commands are left to the mouse handlers. If GetParameters returns false,
            // the run is cancelled, but the Click event still fires.
            if (!Command.IsMomentary && Command.GetParameters())
            {
                Command.run();
            }

            base.OnClick(e);
        }

        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            if (Command.IsMomentary && Command.IsReady)
            {
                Command.run();
            }

            base.OnMouseDown(mevent);
        }

        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            // stop is called on every mouse up for a momentary command, even when run was skipped
            // because the command was not ready.
            if (Command.IsMomentary)
            {
                Command.stop();
            }

            base.OnMouseUp(mevent);
        }

        void command_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            updateText();
        }

        private void command_IsReadyChanged(object sender, EventArgs e)
        {
            // While ncPod reports a momentary command running, readiness changes leave Enabled as
            // it is. The button only re-syncs on a change that arrives after that.
            if (!ncPod.IsMomentaryCommandRunning)
            {
                Enabled = command.IsReady;
            }
        }

        private void updateText()
        {
            if (Command != null && TextCopiedFromCommandText)
            {
                Text = Command.Text;
            }
        }
    }
}
