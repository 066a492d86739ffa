/*
 * Keeps at most one debug log window open, creates it on demand and forgets it once it closes, and
 * lets another form open it from the keyboard. The window holds a LogPanel anchored on all sides
 * under a caption label.
 */
using System.Windows.Forms;

namespace TormeNix.ncPod
{
public class DebugForm : Form
{
	#region Windows Form Designer generated code
	private System.ComponentModel.IContainer components;
    private LogPanel logPanel;
    private System.Windows.Forms.Label label1;
	
	//------------------------------------------------------------------
	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
			this.components.Dispose();

		base.Dispose(disposing);
	}

	//------------------------------------------------------------------
	private
	void InitializeComponent()
	{
		this.logPanel = new TormeNix.ncPod.LogPanel();
		this.label1 = new System.Windows.Forms.Label();
		this.SuspendLayout();
		// 
		// logPanel
		// 
		this.logPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
					| System.Windows.Forms.AnchorStyles.Left) 
					| System.Windows.Forms.AnchorStyles.Right)));
		this.logPanel.Location = new System.Drawing.Point(0, 27);
		this.logPanel.Name = "logPanel";
		this.logPanel.Size = new System.Drawing.Size(898, 397);
		this.logPanel.TabIndex = 0;
		// 
		// label1
		// 
		this.label1.AutoSize = true;
		this.label1.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		this.label1.Location = new System.Drawing.Point(12, 9);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(238, 14);
		this.label1.TabIndex = 1;
		this.label1.Text = "ncPod Log (double click to clear)";
		// 
		// DebugForm
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(898, 424);
		this.Controls.Add(this.label1);
		this.Controls.Add(this.logPanel);
		this.Name = "DebugForm";
		this.Text = "ncPod DebugForm";
		this.ResumeLayout(false);
		this.PerformLayout();

	}
	
	#endregion
	
	//------------------------------------------------------------------
	public DebugForm()
	{
		InitializeComponent();
	}

	//------------------------------------------------------------------
	private static DebugForm instance;
	
	//------------------------------------------------------------------
	public static void ShowInstanceOnControlD( Form anotherForm )
	{
		// Without KeyPreview the host form would not see key presses aimed at its focused child
		// control.
		anotherForm.KeyPreview = true ;  //required for key events
		anotherForm.KeyPress += new KeyPressEventHandler(
			delegate( object sender, KeyPressEventArgs e )
			{
				// Only character code 4 opens the window, and the event is not marked handled.
				if (e.KeyChar == (char)4)
        				ShowInstance();
			}
			);
	}

	//------------------------------------------------------------------
	public static void ShowInstance()
	{
		if (instance == null) 
		{
			instance = new DebugForm();
			// Clearing the field on close lets the next call create a new form; while one is open,
			// further calls do nothing.
			instance.FormClosed += new FormClosedEventHandler(
				delegate( object sender, FormClosedEventArgs e )
					{instance = null; }
				);
			instance.Show() ;
		}
	}
}

}
