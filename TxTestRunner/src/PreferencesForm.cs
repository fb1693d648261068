/*
 * Edits the values in Settings.Default through a modal dialog. OpenDialog copies the settings into
 * the controls with FillControls, shows the dialog, and only on OK writes the controls back with
 * SetSettings and refreshes the parent's toolbar. Cancel leaves the settings untouched. When OK is
 * pressed, FormClosing runs ValidateFields, and a failure cancels the close so the dialog stays
 * open. Two handlers keep dependent controls enabled only while their governing checkbox or radio
 * button is selected.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using TxTestRunner.Properties;

namespace TxTestRunner
{
	public class PreferencesForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button myOKButton;
		private System.Windows.Forms.Button myCancelButton;
		private System.Windows.Forms.CheckBox myDBBackupCheckBox;
		private System.Windows.Forms.Label myFileNameLabel;
		private System.Windows.Forms.TextBox myDBBackupFileNameTextBox;
		private System.Windows.Forms.Button myDBBackupFileNameBrowser;
		private System.Windows.Forms.SaveFileDialog mySaveFileDialog;
		private System.Windows.Forms.CheckBox myStartWithFullBackupCheckBox;
		private System.Windows.Forms.TextBox myUsername;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.RadioButton myUseUsernamePassword;
		private System.Windows.Forms.RadioButton myUseTrustedConnection;
		private System.Windows.Forms.TextBox myPassword;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TabControl myTabs;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.CheckBox myStorePassword;
		private System.Windows.Forms.CheckBox myVideoCheckBox;
		private System.Windows.Forms.CheckBox myVoiceInVideos;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox myVoiceSelection;
		private System.Windows.Forms.CheckBox myFullBackupOnceCheckbox;
		private System.Windows.Forms.CheckBox myDisableUserConfirmationsCheckbox;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public PreferencesForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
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
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PreferencesForm));
			this.myOKButton = new System.Windows.Forms.Button();
			this.myCancelButton = new System.Windows.Forms.Button();
			this.myDBBackupCheckBox = new System.Windows.Forms.CheckBox();
			this.myFileNameLabel = new System.Windows.Forms.Label();
			this.myDBBackupFileNameTextBox = new System.Windows.Forms.TextBox();
			this.myDBBackupFileNameBrowser = new System.Windows.Forms.Button();
			this.mySaveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.myStartWithFullBackupCheckBox = new System.Windows.Forms.CheckBox();
			this.myUseUsernamePassword = new System.Windows.Forms.RadioButton();
			this.myUseTrustedConnection = new System.Windows.Forms.RadioButton();
			this.myPassword = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.myUsername = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.myTabs = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.myFullBackupOnceCheckbox = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.myVoiceSelection = new System.Windows.Forms.TextBox();
			this.myVoiceInVideos = new System.Windows.Forms.CheckBox();
			this.myVideoCheckBox = new System.Windows.Forms.CheckBox();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.myStorePassword = new System.Windows.Forms.CheckBox();
			this.myDisableUserConfirmationsCheckbox = new System.Windows.Forms.CheckBox();
			this.myTabs.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.SuspendLayout();
			// 
			// myOKButton
			// 
			this.myOKButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.myOKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.myOKButton.Location = new System.Drawing.Point(266, 202);
			this.myOKButton.Name = "myOKButton";
			this.myOKButton.Size = new System.Drawing.Size(75, 23);
			this.myOKButton.TabIndex = 0;
			this.myOKButton.Text = "OK";
			this.myOKButton.UseVisualStyleBackColor = true;
			// 
			// myCancelButton
			// 
			this.myCancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.myCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.myCancelButton.Location = new System.Drawing.Point(347, 202);
			this.myCancelButton.Name = "myCancelButton";
			this.myCancelButton.Size = new System.Drawing.Size(75, 23);
			this.myCancelButton.TabIndex = 1;
			this.myCancelButton.Text = "Cancel";
			this.myCancelButton.UseVisualStyleBackColor = true;
			// 
			// myDBBackupCheckBox
			// 
			this.myDBBackupCheckBox.AutoSize = true;
			this.myDBBackupCheckBox.Location = new System.Drawing.Point(6, 6);
			this.myDBBackupCheckBox.Name = "myDBBackupCheckBox";
			this.myDBBackupCheckBox.Size = new System.Drawing.Size(249, 17);
			this.myDBBackupCheckBox.TabIndex = 3;
			this.myDBBackupCheckBox.Text = "Automatic backup before executing each script";
			this.myDBBackupCheckBox.UseVisualStyleBackColor = true;
			this.myDBBackupCheckBox.CheckedChanged += new System.EventHandler(this.myDBBackupCheckBox_CheckStateChanged);
			// 
			// myFileNameLabel
			// 
			this.myFileNameLabel.AutoSize = true;
			this.myFileNameLabel.Location = new System.Drawing.Point(8, 26);
			this.myFileNameLabel.Name = "myFileNameLabel";
			this.myFileNameLabel.Size = new System.Drawing.Size(52, 13);
			this.myFileNameLabel.TabIndex = 4;
			this.myFileNameLabel.Text = "Filename:";
			// 
			// myDBBackupFileNameTextBox
			// 
			this.myDBBackupFileNameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.myDBBackupFileNameTextBox.Location = new System.Drawing.Point(66, 23);
			this.myDBBackupFileNameTextBox.Name = "myDBBackupFileNameTextBox";
			this.myDBBackupFileNameTextBox.Size = new System.Drawing.Size(285, 20);
			this.myDBBackupFileNameTextBox.TabIndex = 5;
			// 
			// myDBBackupFileNameBrowser
			// 
			this.myDBBackupFileNameBrowser.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.myDBBackupFileNameBrowser.Location = new System.Drawing.Point(357, 21);
			this.myDBBackupFileNameBrowser.Name = "myDBBackupFileNameBrowser";
			this.myDBBackupFileNameBrowser.Size = new System.Drawing.Size(27, 23);
			this.myDBBackupFileNameBrowser.TabIndex = 6;
			this.myDBBackupFileNameBrowser.Text = "...";
			this.myDBBackupFileNameBrowser.UseVisualStyleBackColor = true;
			this.myDBBackupFileNameBrowser.Click += new System.EventHandler(this.myDBBackupFileNameBrowser_Click);
			// 
			// mySaveFileDialog
			// 
			this.mySaveFileDialog.Filter = "DB Backup file ( *.bak)|*.bak";
			// 
			// myStartWithFullBackupCheckBox
			// 
			this.myStartWithFullBackupCheckBox.AutoSize = true;
			this.myStartWithFullBackupCheckBox.Location = new System.Drawing.Point(22, 49);
			this.myStartWithFullBackupCheckBox.Name = "myStartWithFullBackupCheckBox";
			this.myStartWithFullBackupCheckBox.Size = new System.Drawing.Size(125, 17);
			this.myStartWithFullBackupCheckBox.TabIndex = 7;
			this.myStartWithFullBackupCheckBox.Text = "Start with full backup";
			this.myStartWithFullBackupCheckBox.UseVisualStyleBackColor = true;
			// 
			// myUseUsernamePassword
			// 
			this.myUseUsernamePassword.AutoSize = true;
			this.myUseUsernamePassword.Location = new System.Drawing.Point(8, 32);
			this.myUseUsernamePassword.Name = "myUseUsernamePassword";
			this.myUseUsernamePassword.Size = new System.Drawing.Size(213, 17);
			this.myUseUsernamePassword.TabIndex = 16;
			this.myUseUsernamePassword.TabStop = true;
			this.myUseUsernamePassword.Text = "Use username/password authentication";
			this.myUseUsernamePassword.UseVisualStyleBackColor = true;
			this.myUseUsernamePassword.CheckedChanged += new System.EventHandler(this.myUseUsernamePassword_CheckedChanged);
			// 
			// myUseTrustedConnection
			// 
			this.myUseTrustedConnection.AutoSize = true;
			this.myUseTrustedConnection.Location = new System.Drawing.Point(8, 8);
			this.myUseTrustedConnection.Name = "myUseTrustedConnection";
			this.myUseTrustedConnection.Size = new System.Drawing.Size(135, 17);
			this.myUseTrustedConnection.TabIndex = 15;
			this.myUseTrustedConnection.TabStop = true;
			this.myUseTrustedConnection.Text = "Use trusted connection";
			this.myUseTrustedConnection.UseVisualStyleBackColor = true;
			// 
			// myPassword
			// 
			this.myPassword.Location = new System.Drawing.Point(88, 79);
			this.myPassword.Name = "myPassword";
			this.myPassword.Size = new System.Drawing.Size(184, 20);
			this.myPassword.TabIndex = 13;
			this.myPassword.UseSystemPasswordChar = true;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(27, 82);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(53, 13);
			this.label3.TabIndex = 14;
			this.label3.Text = "Password";
			// 
			// myUsername
			// 
			this.myUsername.Location = new System.Drawing.Point(88, 55);
			this.myUsername.Name = "myUsername";
			this.myUsername.Size = new System.Drawing.Size(184, 20);
			this.myUsername.TabIndex = 11;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(27, 58);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(55, 13);
			this.label2.TabIndex = 12;
			this.label2.Text = "Username";
			// 
			// myTabs
			// 
			this.myTabs.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.myTabs.Controls.Add(this.tabPage1);
			this.myTabs.Controls.Add(this.tabPage2);
			this.myTabs.Location = new System.Drawing.Point(0, 0);
			this.myTabs.Name = "myTabs";
			this.myTabs.SelectedIndex = 0;
			this.myTabs.Size = new System.Drawing.Size(436, 196);
			this.myTabs.TabIndex = 11;
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.myDisableUserConfirmationsCheckbox);
			this.tabPage1.Controls.Add(this.myFullBackupOnceCheckbox);
			this.tabPage1.Controls.Add(this.label1);
			this.tabPage1.Controls.Add(this.myVoiceSelection);
			this.tabPage1.Controls.Add(this.myVoiceInVideos);
			this.tabPage1.Controls.Add(this.myVideoCheckBox);
			this.tabPage1.Controls.Add(this.myDBBackupCheckBox);
			this.tabPage1.Controls.Add(this.myFileNameLabel);
			this.tabPage1.Controls.Add(this.myDBBackupFileNameBrowser);
			this.tabPage1.Controls.Add(this.myStartWithFullBackupCheckBox);
			this.tabPage1.Controls.Add(this.myDBBackupFileNameTextBox);
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage1.Size = new System.Drawing.Size(428, 170);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "General";
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// myFullBackupOnceCheckbox
			// 
			this.myFullBackupOnceCheckbox.AutoSize = true;
			this.myFullBackupOnceCheckbox.Location = new System.Drawing.Point(22, 72);
			this.myFullBackupOnceCheckbox.Name = "myFullBackupOnceCheckbox";
			this.myFullBackupOnceCheckbox.Size = new System.Drawing.Size(213, 17);
			this.myFullBackupOnceCheckbox.TabIndex = 12;
			this.myFullBackupOnceCheckbox.Text = "Full Backup only once per tester startup";
			this.myFullBackupOnceCheckbox.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(154, 119);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(81, 13);
			this.label1.TabIndex = 11;
			this.label1.Text = "Selected voice:";
			// 
			// myVoiceSelection
			// 
			this.myVoiceSelection.Location = new System.Drawing.Point(241, 115);
			this.myVoiceSelection.Name = "myVoiceSelection";
			this.myVoiceSelection.Size = new System.Drawing.Size(143, 20);
			this.myVoiceSelection.TabIndex = 10;
			// 
			// myVoiceInVideos
			// 
			this.myVoiceInVideos.AutoSize = true;
			this.myVoiceInVideos.Location = new System.Drawing.Point(22, 118);
			this.myVoiceInVideos.Name = "myVoiceInVideos";
			this.myVoiceInVideos.Size = new System.Drawing.Size(98, 17);
			this.myVoiceInVideos.TabIndex = 9;
			this.myVoiceInVideos.Text = "Voice in videos";
			this.myVoiceInVideos.UseVisualStyleBackColor = true;
			// 
			// myVideoCheckBox
			// 
			this.myVideoCheckBox.AutoSize = true;
			this.myVideoCheckBox.Location = new System.Drawing.Point(6, 95);
			this.myVideoCheckBox.Name = "myVideoCheckBox";
			this.myVideoCheckBox.Size = new System.Drawing.Size(160, 17);
			this.myVideoCheckBox.TabIndex = 8;
			this.myVideoCheckBox.Text = "Create videos for video tests";
			this.myVideoCheckBox.UseVisualStyleBackColor = true;
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.myStorePassword);
			this.tabPage2.Controls.Add(this.myUseUsernamePassword);
			this.tabPage2.Controls.Add(this.myUseTrustedConnection);
			this.tabPage2.Controls.Add(this.label2);
			this.tabPage2.Controls.Add(this.myPassword);
			this.tabPage2.Controls.Add(this.myUsername);
			this.tabPage2.Controls.Add(this.label3);
			this.tabPage2.Location = new System.Drawing.Point(4, 22);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage2.Size = new System.Drawing.Size(428, 170);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "Database Connection";
			this.tabPage2.UseVisualStyleBackColor = true;
			// 
			// myStorePassword
			// 
			this.myStorePassword.AutoSize = true;
			this.myStorePassword.Checked = true;
			this.myStorePassword.CheckState = System.Windows.Forms.CheckState.Checked;
			this.myStorePassword.Enabled = false;
			this.myStorePassword.Location = new System.Drawing.Point(44, 105);
			this.myStorePassword.Name = "myStorePassword";
			this.myStorePassword.Size = new System.Drawing.Size(100, 17);
			this.myStorePassword.TabIndex = 17;
			this.myStorePassword.Text = "Store Password";
			this.myStorePassword.UseVisualStyleBackColor = true;
			// 
			// myDisableUserConfirmationsCheckbox
			// 
			this.myDisableUserConfirmationsCheckbox.AutoSize = true;
			this.myDisableUserConfirmationsCheckbox.Location = new System.Drawing.Point(6, 141);
			this.myDisableUserConfirmationsCheckbox.Name = "myDisableUserConfirmationsCheckbox";
			this.myDisableUserConfirmationsCheckbox.Size = new System.Drawing.Size(152, 17);
			this.myDisableUserConfirmationsCheckbox.TabIndex = 13;
			this.myDisableUserConfirmationsCheckbox.Text = "Disable User Confirmations";
			this.myDisableUserConfirmationsCheckbox.UseVisualStyleBackColor = true;
			// 
			// PreferencesForm
			// 
			this.AcceptButton = this.myOKButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(434, 237);
			this.Controls.Add(this.myTabs);
			this.Controls.Add(this.myCancelButton);
			this.Controls.Add(this.myOKButton);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "PreferencesForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Preferences";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PreferencesForm_FormClosing);
			this.myTabs.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage1.PerformLayout();
			this.tabPage2.ResumeLayout(false);
			this.tabPage2.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// parentForm must be a RunnerForm, because the cast after OK throws an
		/// InvalidCastException for any other form.
		/// </summary>
		public void OpenDialog( Form parentForm )
		{
			FillControls();

			// myOKButton's DialogResult is OK, so pressing it returns OK here, but only once
			// validation has let the close go through.
			if ( this.ShowDialog(parentForm) == DialogResult.OK )
			{
				SetSettings();
				((RunnerForm)parentForm).RefreshToolbarButtons();
			}
		}

		protected void FillControls()
		{
			myDBBackupCheckBox.Checked = Settings.Default.DBBackup;
			myDBBackupFileNameTextBox.Text = Settings.Default.DBBackupFileName;
			// Called directly because setting Checked raises CheckedChanged only when the value
			// changes. This ensures the enabled states match even if the setting equals the
			// control's current state. The handler ignores its arguments, so passing nulls is
			// harmless.
			myDBBackupCheckBox_CheckStateChanged(null,null);

			myStartWithFullBackupCheckBox.Checked = Settings.Default.FullBackup;

			myUsername.Text = Settings.Default.SQLUsername;
			myPassword.Text = Settings.Default.SQLPassword;
			myUseTrustedConnection.Checked = Settings.Default.SQLUseTrustedConnection;
			// Both radio buttons are set explicitly so that exactly one of them is checked,
			// whichever state the form was in before.
			myUseUsernamePassword.Checked = !Settings.Default.SQLUseTrustedConnection;
			myStorePassword.Checked = Settings.Default.StorePassword;

			myVideoCheckBox.Checked = Settings.Default.CreateVideos;
			myVoiceInVideos.Checked = Settings.Default.VoiceInVideos;
			myVoiceSelection.Text   = Settings.Default.VoiceSelection;
			myDisableUserConfirmationsCheckbox.Checked = Settings.Default.DisableUserConfirmations;

			myFullBackupOnceCheckbox.Checked = Settings.Default.FullBackupOnlyOnce;

			// Called for the same reason as the backup handler above: to sync the username and
			// password enabled states when the radio value did not change.
			OnUseUsernamePasswordRadioChanged();
		}

		protected void SetSettings()
		{
			Settings.Default.DBBackup = myDBBackupCheckBox.Checked;
			Settings.Default.DBBackupFileName = myDBBackupFileNameTextBox.Text;
			Settings.Default.FullBackup = myStartWithFullBackupCheckBox.Checked;

			Settings.Default.SQLUsername = myUsername.Text;
			Settings.Default.SQLPassword = myPassword.Text;
			// Only the trusted-connection radio is saved, because the username/password radio is
			// always its complement.
			Settings.Default.SQLUseTrustedConnection = myUseTrustedConnection.Checked;
			Settings.Default.StorePassword = myStorePassword.Checked;

			Settings.Default.CreateVideos = myVideoCheckBox.Checked;
			Settings.Default.DisableUserConfirmations = myDisableUserConfirmationsCheckbox.Checked;
			Settings.Default.VoiceInVideos = myVoiceInVideos.Checked;
			Settings.Default.VoiceSelection = myVoiceSelection.Text;

			Settings.Default.FullBackupOnlyOnce = myFullBackupOnceCheckbox.Checked;
		}

		private void myDBBackupCheckBox_CheckStateChanged( object sender, EventArgs  e )
		{
			myDBBackupFileNameBrowser.Enabled = myDBBackupCheckBox.Checked;
			myDBBackupFileNameTextBox.Enabled = myDBBackupCheckBox.Checked;
			myFileNameLabel.Enabled = myDBBackupCheckBox.Checked;
			myStartWithFullBackupCheckBox.Enabled = myDBBackupCheckBox.Checked;
			myFullBackupOnceCheckbox.Enabled = myDBBackupCheckBox.Checked;
		}

		private void PreferencesForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Validation runs only on OK. Cancel or the title-bar close button shuts the dialog
			// without checking.
			if ( this.DialogResult == DialogResult.OK )
				e.Cancel = !ValidateFields();
		}

		protected bool ValidateFields()
		{
			// For example, if backup is checked and the filename is empty, this shows a message
			// and returns false, so the close is cancelled. A filename made only of spaces passes
			// this check.
			if ( myDBBackupCheckBox.Checked && myDBBackupFileNameTextBox.Text.Length == 0 )
			{
				MessageBox.Show("Invalid DB Backup filename");
				return false;
			}
			return true;
		}

		private void myDBBackupFileNameBrowser_Click(object sender, EventArgs e)
		{
			// A chosen path replaces the typed filename, while cancelling the save dialog leaves
			// the text as it was.
			if ( mySaveFileDialog.ShowDialog() == DialogResult.OK )
			{
				myDBBackupFileNameTextBox.Text = mySaveFileDialog.FileName;
			}
		}

		protected void OnUseUsernamePasswordRadioChanged()
		{
			// The username and password boxes are editable only while username/password
			// authentication is selected.
			bool	isChecked = myUseUsernamePassword.Checked;
			myUsername.Enabled = isChecked;
			myPassword.Enabled = isChecked;
		}

		private void myUseUsernamePassword_CheckedChanged(object sender, EventArgs e)
		{
			OnUseUsernamePasswordRadioChanged();
		}
}
}
