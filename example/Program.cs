// Example host program: creates the library's controls, connects the ncPod and shows its status.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TormeNix.ncPod.Example
{
    static class Program
    {
        /// <summary>
        /// Windows Forms runs its UI thread in a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new ExampleForm());
        }
    }

    class ExampleForm : Form
    {
        readonly Label statusLabel = new Label { Dock = DockStyle.Top, Height = 40 };

        public ExampleForm()
        {
            Text = "ncPod example";
            ClientSize = new Size(900, 600);
            // Pick a command by name in the grid's Command property, set its parameters, then
            // press the button to run it.
            CommandButton commandButton = new CommandButton { TextCopiedFromCommandText = true, Dock = DockStyle.Top };
            PropertyGrid propertyGrid = new PropertyGrid { SelectedObject = commandButton, Dock = DockStyle.Left, Width = 350 };
            // Mask 0x40 selects the output bit this check box sets and clears.
            OutputCheckBox spindle = new OutputCheckBox { Mask = 0x40, Text = "Spindle", Dock = DockStyle.Top };
            // Docking lays out the last added control first, so the grid takes the whole left
            // edge, the label, button and check box stack at the top, and the log panel, added
            // first, fills the rest.
            Controls.Add(new LogPanel { Dock = DockStyle.Fill });
            Controls.Add(spindle);
            Controls.Add(commandButton);
            Controls.Add(statusLabel);
            Controls.Add(propertyGrid);

            ncPod.MachineDefinition = new MachineDefinition();
            ncPod.IsSdEnabled = true;
            try
            {
                ncPod.Connect();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, Text);
            }
            // The timer is enabled even when Connect failed, and Ctrl+D on this form opens the log
            // window.
            ncPod.StatusTimerEnabled = true;
            DebugForm.ShowInstanceOnControlD(this);

            ncPod.ConditionsChanged += delegate { showStatus(); };
            ncPod.PositionsChanged += delegate { showStatus(); };
            // Both events redraw the label, and this call fills it before the first event arrives.
            showStatus();
        }

        void showStatus()
        {
            statusLabel.Text = ncPod.StatusSummary;
            if (ncPod.Status != null) statusLabel.Text += Environment.NewLine + string.Join(" ", ncPod.Status.positionsInSteps);
        }
    }
}
