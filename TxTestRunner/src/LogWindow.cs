/*
 * Shows a copy of the runner form's log in a read-only, multiline text box and appends new entries
 * as they arrive, possibly from threads other than the UI thread. The constructor seeds the box
 * from the runner form's stored log text, and AddLogText adds one line at a time. Clear empties
 * both this box and the runner form's stored log. Closing the window reports back to the runner
 * form through OnLogWindowClosed.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Forms;

namespace TxTestRunner
{
	public class LogWindow : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox myLogText;
		private System.Windows.Forms.Button myCloseButton;
		private System.Windows.Forms.Button myClearButton;
		protected	RunnerForm	myRunnerForm; //reference to the main form.

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public LogWindow( RunnerForm runnerForm )
		{
			myRunnerForm = runnerForm;
			InitializeComponent();
			myLogText.Text = runnerForm.LogText;
			ScrollTextBoxEnd(myLogText);
			// Collapses the selection to zero length at the current caret position, so the loaded
			// text is not left highlighted.
			myLogText.Select(myLogText.SelectionStart,0);
		}

		public void AddLogText( string text )
		{
			if (myLogText.InvokeRequired)
			{
				//call back this function with the thread executing from UI
				LogCallback d = new LogCallback(AddLogText);
				// Invoke is synchronous: the calling thread waits until the UI thread has
				// re-entered this method and appended the text.
				this.Invoke(d, new object[] { text });
			}
			else
			{
				// Rebuilds the whole text on each call. Appending "b" to "a" gives "a\r\nb", while
				// an empty box gets just "b" with no leading line break.
				myLogText.Text = myLogText.Text + (( myLogText.Text.Length > 0) ? "\r\n" : "") + text;
				ScrollTextBoxEnd(myLogText);
				myLogText.Select(myLogText.SelectionStart,0);
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			// Runs after the base call, so the runner form is told only after the Closed event
			// handlers have run.
			myRunnerForm.OnLogWindowClosed();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
				if (components != null) 
					components.Dispose();
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		private void InitializeComponent() {
this.myLogText = new System.Windows.Forms.TextBox();
this.myCloseButton = new System.Windows.Forms.Button();
this.myClearButton = new System.Windows.Forms.Button();
this.SuspendLayout();

this.myLogText.Location = new System.Drawing.Point(12, 12);
this.myLogText.Multiline = true;
this.myLogText.Name = "myLogText";
this.myLogText.ReadOnly = true;
this.myLogText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
this.myLogText.Size = new System.Drawing.Size(398, 207);
this.myLogText.TabIndex = 0;

this.myCloseButton.Location = new System.Drawing.Point(335, 225);
this.myCloseButton.Name = "myCloseButton";
this.myCloseButton.Size = new System.Drawing.Size(75, 23);
this.myCloseButton.TabIndex = 1;
this.myCloseButton.Text = "Close";
this.myCloseButton.UseVisualStyleBackColor = true;
this.myCloseButton.Click += new System.EventHandler(this.myCloseButton_Click);

this.myClearButton.Location = new System.Drawing.Point(242, 225);
this.myClearButton.Name = "myClearButton";
this.myClearButton.Size = new System.Drawing.Size(87, 23);
this.myClearButton.TabIndex = 2;
this.myClearButton.Text = "Clear";
this.myClearButton.UseVisualStyleBackColor = true;
this.myClearButton.Click += new System.EventHandler(this.myClearButton_Click);

this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
this.ClientSize = new System.Drawing.Size(422, 254);
this.Controls.Add(this.myClearButton);
this.Controls.Add(this.myCloseButton);
this.Controls.Add(this.myLogText);
this.Name = "LogWindow";
this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
this.Text = "LogWindow";
this.ResumeLayout(false);
this.PerformLayout();
}

		#endregion

		[DllImport("User32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
		static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

		const int		WM_VSCROLL = 277;

		private void ScrollTextBoxEnd(TextBox tb)
		{ 			
			IntPtr wParam = new IntPtr(7);
			IntPtr lParam = new IntPtr( 0 );
			// Sends a vertical-scroll message straight to the text box's window handle.
			SendMessage( tb.Handle, WM_VSCROLL, wParam, lParam );
		}

		private void myCloseButton_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private delegate void LogCallback(string text);

		private void myClearButton_Click(object sender, EventArgs e)
		{
			myLogText.Clear();
			myRunnerForm.ClearLogText();
		}
	}
}
