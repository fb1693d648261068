namespace TxTestRunner
{
    partial class ManageBackupsForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose ( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose ();
            }
            base.Dispose ( disposing );
        }

        #region Windows Form Designer generated code

        private void InitializeComponent ()
        {
            this.components = new System.ComponentModel.Container ();
            this.label1 = new System.Windows.Forms.Label ();
            this.myBackupFilenameText = new System.Windows.Forms.ComboBox ();
            this.myChooseFileButton = new System.Windows.Forms.Button ();
            this.myGrid = new System.Windows.Forms.DataGridView ();
            this.Number = new System.Windows.Forms.DataGridViewTextBoxColumn ();
            this.backupNameDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn ();
            this.BackupDescription = new System.Windows.Forms.DataGridViewTextBoxColumn ();
            this.BackupType = new System.Windows.Forms.DataGridViewTextBoxColumn ();
            this.FirstLSN = new System.Windows.Forms.DataGridViewTextBoxColumn ();
            this.DifferentialBaseLSN = new System.Windows.Forms.DataGridViewTextBoxColumn ();
            this.backupListEntryBindingSource = new System.Windows.Forms.BindingSource ( this.components );
            this.myCancelButton = new System.Windows.Forms.Button ();
            this.myRestoreButton = new System.Windows.Forms.Button ();
            this.myBackupButton = new System.Windows.Forms.Button ();
            this.myStatusStrip = new System.Windows.Forms.StatusStrip ();
            this.myProgressBar = new System.Windows.Forms.ToolStripProgressBar ();
            this.myProgressStatusText = new System.Windows.Forms.ToolStripStatusLabel ();
            this.label2 = new System.Windows.Forms.Label ();
            this.myDatabaseText = new System.Windows.Forms.TextBox ();
            ( (System.ComponentModel.ISupportInitialize) ( this.myGrid ) ).BeginInit ();
            ( (System.ComponentModel.ISupportInitialize) ( this.backupListEntryBindingSource ) ).BeginInit ();
            this.myStatusStrip.SuspendLayout ();
            this.SuspendLayout ();
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point ( 12, 16 );
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size ( 60, 13 );
            this.label1.TabIndex = 0;
            this.label1.Text = "Backup file";
            //
            // myBackupFilenameText
            //
            this.myBackupFilenameText.Anchor = ( (System.Windows.Forms.AnchorStyles) ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.myBackupFilenameText.FormattingEnabled = true;
            this.myBackupFilenameText.Location = new System.Drawing.Point ( 78, 13 );
            this.myBackupFilenameText.Name = "myBackupFilenameText";
            this.myBackupFilenameText.Size = new System.Drawing.Size ( 415, 21 );
            this.myBackupFilenameText.TabIndex = 1;
            //
            // myChooseFileButton
            //
            this.myChooseFileButton.Anchor = ( (System.Windows.Forms.AnchorStyles) ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.myChooseFileButton.Location = new System.Drawing.Point ( 499, 13 );
            this.myChooseFileButton.Name = "myChooseFileButton";
            this.myChooseFileButton.Size = new System.Drawing.Size ( 39, 23 );
            this.myChooseFileButton.TabIndex = 2;
            this.myChooseFileButton.Text = "...";
            this.myChooseFileButton.UseVisualStyleBackColor = true;
            //
            // myGrid
            //
            this.myGrid.AllowUserToAddRows = false;
            this.myGrid.AllowUserToDeleteRows = false;
            this.myGrid.AllowUserToResizeRows = false;
            this.myGrid.Anchor = ( (System.Windows.Forms.AnchorStyles) ( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
                        | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.myGrid.AutoGenerateColumns = false;
            this.myGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.myGrid.Columns.AddRange ( new System.Windows.Forms.DataGridViewColumn[] {
                this.Number,
                this.backupNameDataGridViewTextBoxColumn,
                this.BackupDescription,
                this.BackupType,
                this.FirstLSN,
                this.DifferentialBaseLSN} );
            this.myGrid.DataSource = this.backupListEntryBindingSource;
            this.myGrid.Location = new System.Drawing.Point ( 15, 65 );
            this.myGrid.MultiSelect = false;
            this.myGrid.Name = "myGrid";
            this.myGrid.ReadOnly = true;
            this.myGrid.RowHeadersVisible = false;
            this.myGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.myGrid.Size = new System.Drawing.Size ( 523, 273 );
            this.myGrid.TabIndex = 4;
            //
            // Number
            //
            this.Number.DataPropertyName = "Position";
            this.Number.HeaderText = "#";
            this.Number.Name = "Number";
            this.Number.ReadOnly = true;
            this.Number.Width = 30;
            //
            // backupNameDataGridViewTextBoxColumn
            //
            this.backupNameDataGridViewTextBoxColumn.DataPropertyName = "BackupName";
            this.backupNameDataGridViewTextBoxColumn.HeaderText = "BackupName";
            this.backupNameDataGridViewTextBoxColumn.Name = "backupNameDataGridViewTextBoxColumn";
            this.backupNameDataGridViewTextBoxColumn.ReadOnly = true;
            this.backupNameDataGridViewTextBoxColumn.Width = 230;
            //
            // BackupDescription
            //
            this.BackupDescription.DataPropertyName = "BackupDescription";
            this.BackupDescription.HeaderText = "BackupDescription";
            this.BackupDescription.Name = "BackupDescription";
            this.BackupDescription.ReadOnly = true;
            //
            // BackupType
            //
            this.BackupType.DataPropertyName = "BackupType";
            this.BackupType.HeaderText = "BackupType";
            this.BackupType.Name = "BackupType";
            this.BackupType.ReadOnly = true;
            //
            // FirstLSN
            //
            this.FirstLSN.DataPropertyName = "FirstLSN";
            this.FirstLSN.HeaderText = "FirstLSN";
            this.FirstLSN.Name = "FirstLSN";
            this.FirstLSN.ReadOnly = true;
            //
            // DifferentialBaseLSN
            //
            this.DifferentialBaseLSN.DataPropertyName = "DifferentialBaseLSN";
            this.DifferentialBaseLSN.HeaderText = "DifferentialBaseLSN";
            this.DifferentialBaseLSN.Name = "DifferentialBaseLSN";
            this.DifferentialBaseLSN.ReadOnly = true;
            //
            // backupListEntryBindingSource
            //
            this.backupListEntryBindingSource.DataSource = typeof ( TxTestRunner.BackupListEntry );
            //
            // myCancelButton
            //
            this.myCancelButton.Anchor = ( (System.Windows.Forms.AnchorStyles) ( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.myCancelButton.Location = new System.Drawing.Point ( 448, 344 );
            this.myCancelButton.Name = "myCancelButton";
            this.myCancelButton.Size = new System.Drawing.Size ( 91, 23 );
            this.myCancelButton.TabIndex = 5;
            this.myCancelButton.Text = "Close";
            this.myCancelButton.UseVisualStyleBackColor = true;
            this.myCancelButton.Click += new System.EventHandler ( this.myCancelButton_Click );
            //
            // myRestoreButton
            //
            this.myRestoreButton.Anchor = ( (System.Windows.Forms.AnchorStyles) ( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.myRestoreButton.Location = new System.Drawing.Point ( 349, 344 );
            this.myRestoreButton.Name = "myRestoreButton";
            this.myRestoreButton.Size = new System.Drawing.Size ( 93, 23 );
            this.myRestoreButton.TabIndex = 6;
            this.myRestoreButton.Text = "Restore";
            this.myRestoreButton.UseVisualStyleBackColor = true;
            this.myRestoreButton.Click += new System.EventHandler ( this.myRestoreButton_Click );
            //
            // myBackupButton
            //
            this.myBackupButton.Anchor = ( (System.Windows.Forms.AnchorStyles) ( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.myBackupButton.Enabled = false;
            this.myBackupButton.Location = new System.Drawing.Point ( 250, 344 );
            this.myBackupButton.Name = "myBackupButton";
            this.myBackupButton.Size = new System.Drawing.Size ( 93, 23 );
            this.myBackupButton.TabIndex = 7;
            this.myBackupButton.Text = "Backup";
            this.myBackupButton.UseVisualStyleBackColor = true;
            this.myBackupButton.Click += new System.EventHandler ( this.myBackupButton_Click );
            //
            // myStatusStrip
            //
            this.myStatusStrip.Items.AddRange ( new System.Windows.Forms.ToolStripItem[] {
                this.myProgressBar,
                this.myProgressStatusText} );
            this.myStatusStrip.Location = new System.Drawing.Point ( 0, 370 );
            this.myStatusStrip.Name = "myStatusStrip";
            this.myStatusStrip.Size = new System.Drawing.Size ( 550, 22 );
            this.myStatusStrip.TabIndex = 10;
            this.myStatusStrip.Text = "statusStrip1";
            //
            // myProgressBar
            //
            this.myProgressBar.Name = "myProgressBar";
            this.myProgressBar.Size = new System.Drawing.Size ( 100, 16 );
            //
            // myProgressStatusText
            //
            this.myProgressStatusText.Name = "myProgressStatusText";
            this.myProgressStatusText.Size = new System.Drawing.Size ( 433, 17 );
            this.myProgressStatusText.Spring = true;
            this.myProgressStatusText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // label2
            //
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point ( 12, 41 );
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size ( 53, 13 );
            this.label2.TabIndex = 11;
            this.label2.Text = "Database";
            //
            // myDatabaseText
            //
            this.myDatabaseText.Location = new System.Drawing.Point ( 78, 38 );
            this.myDatabaseText.Name = "myDatabaseText";
            this.myDatabaseText.Size = new System.Drawing.Size ( 199, 20 );
            this.myDatabaseText.TabIndex = 12;
            //
            // ManageBackupsForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF ( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size ( 550, 392 );
            this.Controls.Add ( this.myDatabaseText );
            this.Controls.Add ( this.label2 );
            this.Controls.Add ( this.myStatusStrip );
            this.Controls.Add ( this.myBackupButton );
            this.Controls.Add ( this.myRestoreButton );
            this.Controls.Add ( this.myCancelButton );
            this.Controls.Add ( this.myGrid );
            this.Controls.Add ( this.myChooseFileButton );
            this.Controls.Add ( this.myBackupFilenameText );
            this.Controls.Add ( this.label1 );
            this.Name = "ManageBackupsForm";
            this.Text = "ManageBackups";
            ( (System.ComponentModel.ISupportInitialize) ( this.myGrid ) ).EndInit ();
            ( (System.ComponentModel.ISupportInitialize) ( this.backupListEntryBindingSource ) ).EndInit ();
            this.myStatusStrip.ResumeLayout ( false );
            this.myStatusStrip.PerformLayout ();
            this.ResumeLayout ( false );
            this.PerformLayout ();
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox myBackupFilenameText;
        private System.Windows.Forms.Button myChooseFileButton;
        private System.Windows.Forms.DataGridView myGrid;
        private System.Windows.Forms.Button myCancelButton;
        private System.Windows.Forms.Button myRestoreButton;
        private System.Windows.Forms.Button myBackupButton;
        private System.Windows.Forms.BindingSource backupListEntryBindingSource;
        private System.Windows.Forms.StatusStrip myStatusStrip;
        private System.Windows.Forms.ToolStripProgressBar myProgressBar;
        private System.Windows.Forms.ToolStripStatusLabel myProgressStatusText;
        private System.Windows.Forms.DataGridViewTextBoxColumn Number;
        private System.Windows.Forms.DataGridViewTextBoxColumn backupNameDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn BackupDescription;
        private System.Windows.Forms.DataGridViewTextBoxColumn BackupType;
        private System.Windows.Forms.DataGridViewTextBoxColumn FirstLSN;
        private System.Windows.Forms.DataGridViewTextBoxColumn DifferentialBaseLSN;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox myDatabaseText;
    }
}
