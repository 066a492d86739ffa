/*
 * Shows the shared ncPod log in a list box with the newest entry on top. It refreshes whenever the
 * log reports a change, and it remembers the next serial number it has not yet shown.
 */
using System;
using System.Windows.Forms;

namespace TormeNix.ncPod {
    public class LogPanel : UserControl {

        int logNextSerialNumber;

        protected override void Dispose(bool disposing) {
            // Unsubscribing keeps the log's Changed event from calling into a disposed panel.
            if (disposing) ncPod.Log.Changed -= Log_Changed;
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.logListBox = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // logListBox
            // 
            this.logListBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.logListBox.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.logListBox.FormattingEnabled = true;
            this.logListBox.HorizontalScrollbar = true;
            this.logListBox.ItemHeight = 14;
            this.logListBox.Location = new System.Drawing.Point(0, 0);
            this.logListBox.Name = "logListBox";
            this.logListBox.Size = new System.Drawing.Size(150, 144);
            this.logListBox.TabIndex = 0;
            this.logListBox.DoubleClick += new System.EventHandler(this.logListBox_DoubleClick);
            // 
            // LogPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.logListBox);
            this.Name = "LogPanel";
            this.ResumeLayout(false);

        }

        private ListBox logListBox;
        private System.ComponentModel.IContainer components;

        public LogPanel() {
            InitializeComponent();
            logNextSerialNumber = 0;
            updateLogListBox();
            ncPod.Log.Changed += Log_Changed;
        }

        /// <summary>
        /// Clearing only empties the view; logNextSerialNumber is kept, so cleared entries do not
        /// come back.
        /// </summary>
        private void logListBox_DoubleClick(object sender, EventArgs e) {
            logListBox.Items.Clear();
        }

        void Log_Changed(object sender, EventArgs e) {
            updateLogListBox();
        }

        private void updateLogListBox() {
            LogEntry[] newEntries = ncPod.Log.copyFrom(logNextSerialNumber);
            for (int i = 0; i < newEntries.Length; i++) {
                logListBox.Items.Insert(0, newEntries[i]);
                logNextSerialNumber = newEntries[i].SerialNumber + 1;
            }
        }
    }
}
