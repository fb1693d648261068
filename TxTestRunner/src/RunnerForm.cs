/*
 * Shows a test suite file as a checkable tree of groups, tests and WinForm subtests, runs the
 * checked tests on a worker thread, and colours tree nodes as status messages come in. LoadFile
 * replaces the suite and fills five dictionaries that map tree nodes to suite items and back; the
 * run, context-menu and set-selection handlers all look up through them. The suite's status
 * callback may arrive on a worker thread and is marshalled to the UI thread with Invoke before it
 * touches controls, the log text or the running state. myIsUpdatingInProgress stops check-box
 * cascades while the code sets check states itself. Settings.Default holds the toolbar toggles,
 * connection and backup options, the recent-file list and the window bounds, and it is saved when
 * the form closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using TxTestRunner.Properties;
using TxTestSuiteLib;
using TxTestSuiteScript;
using Timer = System.Timers.Timer;

namespace TxTestRunner
{
    /// <summary>
    /// Main window. It owns the loaded suite, the node mappings built from it, and the thread,
    /// timer and flags for a single run at a time.
    /// </summary>
    public class RunnerForm : Form
    {
        private MenuStrip myMenuStrip;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private ToolStripMenuItem preferencesToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem quitToolStripMenuItem;
        private ToolStripMenuItem testsToolStripMenuItem;
        private ToolStripMenuItem runSelectedToolStripMenuItem;
        private ToolStripMenuItem toolStripMenuOpen;
        private ToolStripMenuItem recentToolStripMenuItem;
        private ToolStripMenuItem stopToolStripMenuItem;
        private ToolStripMenuItem showLogWindowToolStripMenuItem;
        private OpenFileDialog myOpenFileDialog;
        private ImageList myImageList;
        private ToolStrip myToolStrip;
        private ToolStripComboBox mySetComboBox;
        private ToolStripButton myStartButton;
        private TreeView myTestTree;
        private ToolStripMenuItem recent1ToolStripMenuItem;
        private ToolStripMenuItem recent2ToolStripMenuItem;
        private ToolStripMenuItem recent3ToolStripMenuItem;
        private ToolStripMenuItem recent4ToolStripMenuItem;
        private ContextMenuStrip myContextMenuStrip;
        private ToolStripMenuItem myViewScriptoolStripMenuItem;
        private ToolStripMenuItem myViewLogToolStripMenuItem;
        private ToolStripMenuItem nopToolStripMenuItem;
        private ToolStripMenuItem jkjkToolStripMenuItem;
        private ToolStripMenuItem toolStripMenuItem1;
        private ToolStripButton myStopButton;
        private ToolStripButton myAutoBackup;
        private IContainer components = null;
        private ToolStripButton myVideoButton;
        private ToolStripMenuItem viewVideoToolStripMenuItem;
        private ToolStripMenuItem manageBackupsToolStripMenuItem;
        private ListBox myStatusListBox;
        /// <summary>
        /// Path of the loaded suite file. LoadTree reads it, and it is the entry moved to the front
        /// of the recent list.
        /// </summary>
        protected string myTestFilename;
        /// <summary>
        /// A new instance is made on every load. It stays null until the first load, which is why
        /// several handlers test it before use.
        /// </summary>
        protected TxTestSuite mySuite;
        /// <summary>
        /// Test nodes only. A run collects its tests from the checked keys here, and the script,
        /// log and video actions resolve right-clicked nodes through it.
        /// </summary>
        private Dictionary<TreeNode, TestSuiteTestGroupTest> myNodeDict;
        /// <summary>
        /// Grey WinForm subtest nodes. They are not keys of myNodeDict, so a run never collects
        /// them on their own.
        /// </summary>
        private Dictionary<TreeNode, TestSuiteTestGroupTestWinTest> mySubNodeDict;
        /// <summary>
        /// Reverse of myNodeDict. Status messages and set selection use it to find the node for a
        /// test.
        /// </summary>
        private Dictionary<TestSuiteTestGroupTest, TreeNode> myTestNodeDict;
        /// <summary>
        /// Filled for each group node in LoadTree.
        /// </summary>
        private Dictionary<TreeNode, TestSuiteTestGroup> myNodeGroupDict;
        /// <summary>
        /// UncheckAllTreeNodes uses it to reach each group's node.
        /// </summary>
        private Dictionary<TestSuiteTestGroup, TreeNode> myGroupNodeDict;
        protected LogWindow myLogWindow;
        /// <summary>
        /// While true, myTestTree_AfterCheck does not cascade, so code can set Checked without
        /// starting more check changes.
        /// </summary>
        protected bool myIsUpdatingInProgress;
        /// <summary>
        /// The node that got the most recent run message. Its group is collapsed once execution
        /// moves into a different group.
        /// </summary>
        private TreeNode myLastExecutedNode;
        /// <summary>
        /// Changed only on the UI thread, by OnRunStarted and OnRunFinished.
        /// </summary>
        protected RunningState myRunningState = RunningState.NotRunning;
        protected DateTime myStartTime;
        /// <summary>
        /// Every log line so far, each ending in CRLF. It is emptied only by ClearLogText.
        /// </summary>
        protected string myLogText = "";
        /// <summary>
        /// Created anew for each run. A System.Timers timer raises Elapsed on a thread-pool thread,
        /// not on the UI thread.
        /// </summary>
        private Timer myTimer;
        /// <summary>
        /// Taken from the check boxes on the UI thread before the worker starts. The worker then
        /// reads it.
        /// </summary>
        private List<TestSuiteTestGroupTest> myTestsToRun;
        private Thread myTestRunnerThread;
        /// <summary>
        /// Written by the worker before it starts the after-run thread, which reads it.
        /// </summary>
        private bool myWasSuccess;
        private Thread myAfterRunThread;
        /// <summary>
        /// Node under the mouse at the last MouseDown of any button, or null over empty space.
        /// </summary>
        protected TreeNode myRightClickNode;
        /// <summary>
        /// Set the first time a run has full backups enabled, and never cleared while this form
        /// exists.
        /// </summary>
        protected bool myFullBackupHappenedAlready = false;

        #region Constructor

        /// <summary>
        /// InitializeComponent must run first because every later step uses its controls. Only
        /// args[0] is treated as a file to open; any further arguments are ignored.
        /// </summary>
        public RunnerForm(string[] args)
        {
            InitializeComponent();

            RefreshRecentProjectsInMenu();

            // Replaces the designer's start image with image 0 of the image list.
            myStartButton.Image = myImageList.Images[0];
            myTestTree.CheckBoxes = true;

            if (args.Length > 0)
                LoadFile(args[0]);

            RefreshToolbarButtons();
        }

        #endregion

        /// <summary>
        /// Makes the two toggle buttons match the stored settings. Settings changed elsewhere show
        /// up only after this is called again.
        /// </summary>
        public void RefreshToolbarButtons()
        {
            myAutoBackup.Checked = Settings.Default.DBBackup;
            myVideoButton.Checked = Settings.Default.CreateVideos;
        }

        #region Dispose(bool disposing)

        /// <summary>
        /// Disposes the container that holds the image list and the context menu, then the rest of
        /// the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            
            base.Dispose(disposing);
        }

        #endregion



        #region InitializeComponent()

        /// <summary>
        /// Creates the controls and attaches every event handler used below. The four recent items
        /// carry Tag "0" to "3", which recentToolStripMenuItem_Click turns into an index into
        /// RecentProjects. The stop button starts disabled, and StartPosition is Manual so the
        /// location set in RunnerForm_Load takes effect.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RunnerForm));
            this.myMenuStrip = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.preferencesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.recentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.recent1ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.recent2ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.recent3ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.recent4ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.quitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.testsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.runSelectedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stopToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showLogWindowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.manageBackupsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.myOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.myImageList = new System.Windows.Forms.ImageList(this.components);
            this.myToolStrip = new System.Windows.Forms.ToolStrip();
            this.mySetComboBox = new System.Windows.Forms.ToolStripComboBox();
            this.myAutoBackup = new System.Windows.Forms.ToolStripButton();
            this.myVideoButton = new System.Windows.Forms.ToolStripButton();
            this.myStopButton = new System.Windows.Forms.ToolStripButton();
            this.myStartButton = new System.Windows.Forms.ToolStripButton();
            this.myTestTree = new System.Windows.Forms.TreeView();
            this.myContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.myViewScriptoolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.myViewLogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewVideoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.nopToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.jkjkToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.myStatusListBox = new System.Windows.Forms.ListBox();
            this.myMenuStrip.SuspendLayout();
            this.myToolStrip.SuspendLayout();
            this.myContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // myMenuStrip
            // 
            this.myMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.testsToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.myMenuStrip.Location = new System.Drawing.Point(0, 0);
            this.myMenuStrip.Name = "myMenuStrip";
            this.myMenuStrip.Size = new System.Drawing.Size(258, 24);
            this.myMenuStrip.TabIndex = 0;
            this.myMenuStrip.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuOpen,
            this.preferencesToolStripMenuItem,
            this.recentToolStripMenuItem,
            this.toolStripSeparator1,
            this.quitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // toolStripMenuOpen
            // 
            this.toolStripMenuOpen.Image = ((System.Drawing.Image)(resources.GetObject("toolStripMenuOpen.Image")));
            this.toolStripMenuOpen.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripMenuOpen.Name = "toolStripMenuOpen";
            this.toolStripMenuOpen.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.toolStripMenuOpen.Size = new System.Drawing.Size(209, 22);
            this.toolStripMenuOpen.Text = "&Open test series...";
            this.toolStripMenuOpen.Click += new System.EventHandler(this.toolStripMenuOpen_Click);
            // 
            // preferencesToolStripMenuItem
            // 
            this.preferencesToolStripMenuItem.Name = "preferencesToolStripMenuItem";
            this.preferencesToolStripMenuItem.Size = new System.Drawing.Size(209, 22);
            this.preferencesToolStripMenuItem.Text = "Preferences...";
            this.preferencesToolStripMenuItem.Click += new System.EventHandler(this.preferencesToolStripMenuItem_Click);
            // 
            // recentToolStripMenuItem
            // 
            this.recentToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.recent1ToolStripMenuItem,
            this.recent2ToolStripMenuItem,
            this.recent3ToolStripMenuItem,
            this.recent4ToolStripMenuItem});
            this.recentToolStripMenuItem.Name = "recentToolStripMenuItem";
            this.recentToolStripMenuItem.Size = new System.Drawing.Size(209, 22);
            this.recentToolStripMenuItem.Text = "Recent";
            // 
            // recent1ToolStripMenuItem
            // 
            this.recent1ToolStripMenuItem.Name = "recent1ToolStripMenuItem";
            this.recent1ToolStripMenuItem.Size = new System.Drawing.Size(67, 22);
            this.recent1ToolStripMenuItem.Tag = "0";
            this.recent1ToolStripMenuItem.Click += new System.EventHandler(this.recentToolStripMenuItem_Click);
            // 
            // recent2ToolStripMenuItem
            // 
            this.recent2ToolStripMenuItem.Name = "recent2ToolStripMenuItem";
            this.recent2ToolStripMenuItem.Size = new System.Drawing.Size(67, 22);
            this.recent2ToolStripMenuItem.Tag = "1";
            this.recent2ToolStripMenuItem.Click += new System.EventHandler(this.recentToolStripMenuItem_Click);
            // 
            // recent3ToolStripMenuItem
            // 
            this.recent3ToolStripMenuItem.Name = "recent3ToolStripMenuItem";
            this.recent3ToolStripMenuItem.Size = new System.Drawing.Size(67, 22);
            this.recent3ToolStripMenuItem.Tag = "2";
            this.recent3ToolStripMenuItem.Click += new System.EventHandler(this.recentToolStripMenuItem_Click);
            // 
            // recent4ToolStripMenuItem
            // 
            this.recent4ToolStripMenuItem.Name = "recent4ToolStripMenuItem";
            this.recent4ToolStripMenuItem.Size = new System.Drawing.Size(67, 22);
            this.recent4ToolStripMenuItem.Tag = "3";
            this.recent4ToolStripMenuItem.Click += new System.EventHandler(this.recentToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(206, 6);
            // 
            // quitToolStripMenuItem
            // 
            this.quitToolStripMenuItem.Name = "quitToolStripMenuItem";
            this.quitToolStripMenuItem.Size = new System.Drawing.Size(209, 22);
            this.quitToolStripMenuItem.Text = "E&xit";
            this.quitToolStripMenuItem.Click += new System.EventHandler(this.quitToolStripMenuItem_Click);
            // 
            // testsToolStripMenuItem
            // 
            this.testsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.runSelectedToolStripMenuItem,
            this.stopToolStripMenuItem,
            this.showLogWindowToolStripMenuItem,
            this.manageBackupsToolStripMenuItem});
            this.testsToolStripMenuItem.Name = "testsToolStripMenuItem";
            this.testsToolStripMenuItem.Size = new System.Drawing.Size(46, 20);
            this.testsToolStripMenuItem.Text = "Tests";
            // 
            // runSelectedToolStripMenuItem
            // 
            this.runSelectedToolStripMenuItem.Name = "runSelectedToolStripMenuItem";
            this.runSelectedToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.R)));
            this.runSelectedToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
            this.runSelectedToolStripMenuItem.Text = "Run selected";
            this.runSelectedToolStripMenuItem.Click += new System.EventHandler(this.runSelectedToolStripMenuItem_Click);
            // 
            // stopToolStripMenuItem
            // 
            this.stopToolStripMenuItem.Name = "stopToolStripMenuItem";
            this.stopToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
            this.stopToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
            this.stopToolStripMenuItem.Text = "Stop";
            this.stopToolStripMenuItem.Click += new System.EventHandler(this.stopToolStripMenuItem_Click);
            // 
            // showLogWindowToolStripMenuItem
            // 
            this.showLogWindowToolStripMenuItem.Name = "showLogWindowToolStripMenuItem";
            this.showLogWindowToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.L)));
            this.showLogWindowToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
            this.showLogWindowToolStripMenuItem.Text = "Show log window";
            this.showLogWindowToolStripMenuItem.Click += new System.EventHandler(this.showLogWindowToolStripMenuItem_Click);
            // 
            // manageBackupsToolStripMenuItem
            // 
            this.manageBackupsToolStripMenuItem.Name = "manageBackupsToolStripMenuItem";
            this.manageBackupsToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.B)));
            this.manageBackupsToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
            this.manageBackupsToolStripMenuItem.Text = "Manage Backups";
            this.manageBackupsToolStripMenuItem.Click += new System.EventHandler(this.manageBackupsToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(116, 22);
            this.aboutToolStripMenuItem.Text = "About...";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // myOpenFileDialog
            // 
            this.myOpenFileDialog.Filter = "Test series XML files (*.series.xml)|*.series.xml|XML files (*.xml)|*.xml|All fi" +
    "les|*.*";
            // 
            // myImageList
            // 
            this.myImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("myImageList.ImageStream")));
            this.myImageList.TransparentColor = System.Drawing.Color.Empty;
            this.myImageList.Images.SetKeyName(0, "start.png");
            this.myImageList.Images.SetKeyName(1, "stop.png");
            this.myImageList.Images.SetKeyName(2, "play_icon2.gif");
            // 
            // myToolStrip
            // 
            this.myToolStrip.CanOverflow = false;
            this.myToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mySetComboBox,
            this.myAutoBackup,
            this.myVideoButton,
            this.myStopButton,
            this.myStartButton});
            this.myToolStrip.Location = new System.Drawing.Point(0, 24);
            this.myToolStrip.Name = "myToolStrip";
            this.myToolStrip.Size = new System.Drawing.Size(258, 25);
            this.myToolStrip.TabIndex = 6;
            this.myToolStrip.Text = "ToolStrip";
            // 
            // mySetComboBox
            // 
            this.mySetComboBox.AutoSize = false;
            this.mySetComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mySetComboBox.Name = "mySetComboBox";
            this.mySetComboBox.Size = new System.Drawing.Size(150, 23);
            this.mySetComboBox.SelectedIndexChanged += new System.EventHandler(this.mySetComboBox_SelectedIndexChanged);
            // 
            // myAutoBackup
            // 
            this.myAutoBackup.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.myAutoBackup.Image = global::TxTestRunner.Properties.Resources.autobackupicon;
            this.myAutoBackup.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.myAutoBackup.Name = "myAutoBackup";
            this.myAutoBackup.Size = new System.Drawing.Size(23, 22);
            this.myAutoBackup.Text = "Autobackup";
            this.myAutoBackup.Click += new System.EventHandler(this.myAutoBackup_Click);
            // 
            // myVideoButton
            // 
            this.myVideoButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.myVideoButton.Image = global::TxTestRunner.Properties.Resources.videoicon;
            this.myVideoButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.myVideoButton.Name = "myVideoButton";
            this.myVideoButton.Size = new System.Drawing.Size(23, 22);
            this.myVideoButton.Text = "Video";
            this.myVideoButton.Click += new System.EventHandler(this.myVideoButton_Click);
            // 
            // myStopButton
            // 
            this.myStopButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.myStopButton.Enabled = false;
            this.myStopButton.Image = global::TxTestRunner.Properties.Resources.stop_icon;
            this.myStopButton.Name = "myStopButton";
            this.myStopButton.Size = new System.Drawing.Size(23, 22);
            this.myStopButton.Text = "Stop";
            this.myStopButton.Click += new System.EventHandler(this.myStopButton_Click);
            // 
            // myStartButton
            // 
            this.myStartButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.myStartButton.Image = global::TxTestRunner.Properties.Resources.play_icon2;
            this.myStartButton.Name = "myStartButton";
            this.myStartButton.Size = new System.Drawing.Size(23, 22);
            this.myStartButton.Text = "Start";
            this.myStartButton.Click += new System.EventHandler(this.myStartButton_Click);
            // 
            // myTestTree
            // 
            this.myTestTree.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.myTestTree.ContextMenuStrip = this.myContextMenuStrip;
            this.myTestTree.Location = new System.Drawing.Point(0, 49);
            this.myTestTree.Name = "myTestTree";
            this.myTestTree.Size = new System.Drawing.Size(258, 214);
            this.myTestTree.TabIndex = 7;
            this.myTestTree.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.myTestTree_AfterCheck);
            this.myTestTree.MouseDown += new System.Windows.Forms.MouseEventHandler(this.myTestTree_MouseDown);
            // 
            // myContextMenuStrip
            // 
            this.myContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.myViewScriptoolStripMenuItem,
            this.myViewLogToolStripMenuItem,
            this.viewVideoToolStripMenuItem});
            this.myContextMenuStrip.Name = "myContextMenuStrip";
            this.myContextMenuStrip.Size = new System.Drawing.Size(141, 70);
            // 
            // myViewScriptoolStripMenuItem
            // 
            this.myViewScriptoolStripMenuItem.Name = "myViewScriptoolStripMenuItem";
            this.myViewScriptoolStripMenuItem.Size = new System.Drawing.Size(140, 22);
            this.myViewScriptoolStripMenuItem.Text = "View script...";
            this.myViewScriptoolStripMenuItem.Click += new System.EventHandler(this.myViewScriptoolStripMenuItem_Click);
            // 
            // myViewLogToolStripMenuItem
            // 
            this.myViewLogToolStripMenuItem.Name = "myViewLogToolStripMenuItem";
            this.myViewLogToolStripMenuItem.Size = new System.Drawing.Size(140, 22);
            this.myViewLogToolStripMenuItem.Text = "View log...";
            this.myViewLogToolStripMenuItem.Click += new System.EventHandler(this.myViewLogToolStripMenuItem_Click);
            // 
            // viewVideoToolStripMenuItem
            // 
            this.viewVideoToolStripMenuItem.Name = "viewVideoToolStripMenuItem";
            this.viewVideoToolStripMenuItem.Size = new System.Drawing.Size(140, 22);
            this.viewVideoToolStripMenuItem.Text = "View video...";
            this.viewVideoToolStripMenuItem.Click += new System.EventHandler(this.viewVideoToolStripMenuItem_Click);
            // 
            // nopToolStripMenuItem
            // 
            this.nopToolStripMenuItem.Name = "nopToolStripMenuItem";
            this.nopToolStripMenuItem.Size = new System.Drawing.Size(38, 20);
            this.nopToolStripMenuItem.Text = "Nop";
            // 
            // jkjkToolStripMenuItem
            // 
            this.jkjkToolStripMenuItem.Name = "jkjkToolStripMenuItem";
            this.jkjkToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.jkjkToolStripMenuItem.Text = "jkjk";
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(113, 20);
            this.toolStripMenuItem1.Text = "toolStripMenuItem1";
            // 
            // myStatusListBox
            // 
            this.myStatusListBox.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.myStatusListBox.FormattingEnabled = true;
            this.myStatusListBox.Location = new System.Drawing.Point(0, 269);
            this.myStatusListBox.Name = "myStatusListBox";
            this.myStatusListBox.Size = new System.Drawing.Size(258, 95);
            this.myStatusListBox.TabIndex = 8;
            // 
            // RunnerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(258, 364);
            this.Controls.Add(this.myStatusListBox);
            this.Controls.Add(this.myTestTree);
            this.Controls.Add(this.myToolStrip);
            this.Controls.Add(this.myMenuStrip);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.myMenuStrip;
            this.Name = "RunnerForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Test Runner";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.RunnerForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.RunnerForm_FormClosed);
            this.Load += new System.EventHandler(this.RunnerForm_Load);
            this.Resize += new System.EventHandler(this.RunnerForm_Resize);
            this.myMenuStrip.ResumeLayout(false);
            this.myMenuStrip.PerformLayout();
            this.myToolStrip.ResumeLayout(false);
            this.myToolStrip.PerformLayout();
            this.myContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// Resets test nodes only; group and WinForm subnodes keep their colour. Does nothing
        /// before a file is loaded.
        /// </summary>
        protected void ResetColorAllNodes()
        {
            if (myTestNodeDict != null)
                foreach (TreeNode treeNode in myTestNodeDict.Values)
                    treeNode.ForeColor = Color.Black;
        }

        /// <summary>
        /// On a missing file it shows a message and changes nothing. Otherwise it repaints first so
        /// the window is current before a possibly long load. It then loads, subscribes to the new
        /// suite's status events, and puts the file at the front of the recent list. Errors are
        /// shown in a message box.
        /// </summary>
        protected void LoadFile(string fileName)
        {
            if (File.Exists(fileName))
            {
                try
                {
                    this.Refresh();
                    this.Invalidate(true);
                    Application.DoEvents();

                    // Set before LoadTree, which reads the file name from this field.
                    myTestFilename = fileName;
                    myTestTree.Nodes.Clear();

                    LoadTree();

                    // Subscribes after LoadTree, because LoadTree creates a new suite object.
                    mySuite.LogStatusHandler += LogStatusHandler;

                    // Reached only when loading did not throw, so files that fail to load are not
                    // added to the recent list.
                    RefreshRecentProjects();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error while loading test series:\n" + ex.Message);
                }
            }
            else
            {
                MessageBox.Show("The file " + fileName + " doesn't exist.");
            }
        }

        /// <summary>
        /// Starts from a new suite and new dictionaries on every call. Top-level items that are not
        /// groups, and group items that are not tests, are skipped and get no node. Dictionary.Add
        /// throws if the same test object appears twice; LoadFile reports that in a message box.
        /// </summary>
        private void LoadTree()
        {
            mySuite = new TxTestSuite();

            myNodeDict = new Dictionary<TreeNode, TestSuiteTestGroupTest>();
            myTestNodeDict = new Dictionary<TestSuiteTestGroupTest, TreeNode>();

            myNodeGroupDict = new Dictionary<TreeNode, TestSuiteTestGroup>();
            myGroupNodeDict = new Dictionary<TestSuiteTestGroup, TreeNode>();

            mySubNodeDict = new Dictionary<TreeNode, TestSuiteTestGroupTestWinTest>();

            mySuite.Load(myTestFilename);

            myTestTree.BeginUpdate();
            
            foreach (var item in mySuite.TestItems)
            {
                if (!(item is TestSuiteTestGroup))
                    continue;

                TestSuiteTestGroup group = item as TestSuiteTestGroup;
                
                TreeNode groupNode = myTestTree.Nodes.Add(group.Name);
                myNodeGroupDict.Add(groupNode, group);
                myGroupNodeDict.Add(group, groupNode);

                foreach (var subitem in group.Items)
                {
                    if (!(subitem is TestSuiteTestGroupTest))
                        continue;

                    var subtest = (TestSuiteTestGroupTest) subitem;
                    TreeNode subnode = null;

                    string testName = "";
                    // A test with no Name gets a label built from its file. For example,
                    // "Login.XML" with Video set and a WinForm id gives "Login (video) (win)". The
                    // ".xml" check ignores case. An explicit Name is used as it is, with no
                    // suffixes.
                    if (subtest.Name == null || subtest.Name.Length == 0)
                    {
                        testName = subtest.Filename;

                        if (testName.ToLower().EndsWith(".xml"))
                            testName = testName.Substring(0, testName.Length - 4);

                        if (subtest.Video)
                            testName += " (video)";

                        if (!TxTestSuite.IsEmpty(subtest.WinFormApplicationId))
                        {
                            testName += " (win)";
                        }
                    }
                    else
                    {
                        testName = subtest.Name;
                    }

                    subnode = groupNode.Nodes.Add(testName);
                    subnode.ImageIndex = 1;

                    // Only tests with a WinForm application id get child nodes, one per WinTest
                    // item. The "(video)" suffix comes from the parent test's Video flag, not from
                    // the subtest.
                    if (!TxTestSuite.IsEmpty(subtest.WinFormApplicationId))
                    {
                        foreach (var winSubtest in subtest.Items)
                        {
                            if (!(winSubtest is TestSuiteTestGroupTestWinTest))
                                continue;

                            TestSuiteTestGroupTestWinTest winTest = winSubtest as TestSuiteTestGroupTestWinTest;
                            TreeNode winSubNode = null;

                            string winTestName = "";
                            
                            winTestName = winTest.Filename;
                            if (winTestName.ToLower().EndsWith(".xml"))
                                winTestName = winTestName.Substring(0, winTestName.Length - 4);

                            if (subtest.Video)
                                winTestName += " (video)";

                            winSubNode = subnode.Nodes.Add(winTestName);
                            winSubNode.ImageIndex = 1;
                            winSubNode.BackColor = Color.LightGray;

                            mySubNodeDict.Add(winSubNode, winTest);
                        }
                    }

                    // Stored in both directions, so status messages can find the node from the
                    // test and context actions can find the test from the node.
                    myNodeDict.Add(subnode, subtest);
                    myTestNodeDict.Add(subtest, subnode);
                }
            }

            myTestTree.EndUpdate();

            // Item 0 is a blank entry meaning "no set". Item i (i ≥ 1) stands for SetNames[i - 1],
            // which mySetComboBox_SelectedIndexChanged relies on.
            mySetComboBox.Items.Clear();
            mySetComboBox.Items.Add("");
            mySetComboBox.Items.AddRange(mySuite.SetNames.ToArray());
        }

        /// <summary>
        /// Suite callback that may run on the worker thread. Off the UI thread it re-enters itself
        /// through Invoke, which blocks until the UI thread has handled the message. A null test is
        /// swapped for a new empty test object first; that object is not in myTestNodeDict, so it
        /// takes the no-node branch.
        /// </summary>
        private void LogStatusHandler(TestSuiteTestGroupTest test, TxTestMessageTypeEnum mtype, string message)
        {
            if (myTestTree.InvokeRequired)
            {
                LogStatusHandlerCallback d = LogStatusHandler;
                if (test == null) test = new TestSuiteTestGroupTest();
                Invoke(d, new object[] {test, mtype, message});
            }
            else
            {
                // For example, a test named "Login", type success and message "ok" give
                // "Login:success ok", because the enum prints its member name.
                string text = (test == null?"":test.Name) + ":" + mtype + " " + message;

                Debug.WriteLine(text);

                SetStatusText(text);

                TreeNode testNode = null;

                if (test != null && myTestNodeDict.ContainsKey(test))
                    testNode = myTestNodeDict[test];

                if (testNode != null)
                {
                    switch (mtype)
                    {
                        case TxTestMessageTypeEnum.log:
                            break;
                        // Collapses the previous group only when the new test is in a different
                        // group. It then marks the new test blue, expands its group and scrolls it
                        // into view.
                        case TxTestMessageTypeEnum.run:

                            // Collapse last executed
                            if (myLastExecutedNode != null)
                            {
                                if (myLastExecutedNode.Parent != testNode.Parent
                                    && myLastExecutedNode.Parent != null
                                    && myLastExecutedNode.Parent.IsExpanded)
                                    myLastExecutedNode.Parent.Collapse();
                            }

                            myLastExecutedNode = testNode;

                            testNode.ForeColor = Color.Blue;
                            
                            if (testNode.Parent != null && !testNode.Parent.IsExpanded)
                                testNode.Parent.Expand();

                            testNode.EnsureVisible();

                            CommandOutputHandler(message);
                            break;
                        // Unchecking is a user-style change, because the flag is false here.
                        // AfterCheck therefore also unchecks its WinForm children, and the next
                        // run, which collects only checked nodes, leaves this test out.
                        case TxTestMessageTypeEnum.success:
                            testNode.Checked = false;
                            testNode.ForeColor = Color.Green;
                            CommandOutputHandler(message);
                            break;
                        // Failed tests stay checked, so running again retries them.
                        case TxTestMessageTypeEnum.error:
                            testNode.ForeColor = Color.Red;
                            CommandOutputHandler(message);
                            break;
                        case TxTestMessageTypeEnum.message:
                            CommandOutputHandler(message);
                            break;
                        // The two end types are handled after the switch, whether or not a node
                        // was found.
                        case TxTestMessageTypeEnum.runEnded:
                            break;
                        case TxTestMessageTypeEnum.runAborted:
                            break;
                    }
                }
                else
                {
                    // With no matching node, the log gets the full "name:type message" text
                    // instead of the bare message.
                    CommandOutputHandler(text);
                }
                // runEnded counts as success and runAborted as failure. Either one returns the
                // form to the not-running state.
                if (mtype == TxTestMessageTypeEnum.runEnded ||
                    mtype == TxTestMessageTypeEnum.runAborted)
                {
                    bool wasSuccess = mtype == TxTestMessageTypeEnum.runEnded;
                    OnRunFinished(wasSuccess);
                }
            }
        }

        /// <summary>
        /// Stops the timer on the calling thread before marshalling. The UI part re-enables Start
        /// and clears the running state. It can run more than once per run, from the runEnded
        /// message, DoAfterRun and the stop path; each call sets the same values again.
        /// </summary>
        protected void OnRunFinished(bool success)
        {
            if (myTimer != null)
                myTimer.Enabled = false;

            if (myToolStrip.InvokeRequired)
            {
                OnRunFinishedCallback d = OnRunFinished;
                Invoke(d, new object[] { success });
            }
            else
            {
                myStartButton.Enabled = true;

                myRunningState = RunningState.NotRunning;
            }
        }

        /// <summary>
        /// On the UI thread it sets the state to Running, swaps which toolbar button is enabled,
        /// records the start time and resets node colours.
        /// </summary>
        protected void OnRunStarted()
        {
            if (myToolStrip.InvokeRequired)
            {
                OnRunStartedCallback d = OnRunStarted;
                Invoke(d);
            }
            else
            {
                myRunningState = RunningState.Running;
                myStartButton.Enabled = false;
                myStopButton.Enabled = true;
                myStartTime = DateTime.Now;
                ResetColorAllNodes();
            }
        }

        /// <summary>
        /// Null text is ignored. Lines are only ever added to the list, never removed.
        /// </summary>
        private void SetStatusText(string text)
        {
            if (text == null)
                return;

            if (myStatusListBox.InvokeRequired)
            {
                SetTextCallback d = SetStatusText;
                Invoke(d, new object[] { text });
            }
            else
            {
                myStatusListBox.Items.Add(text);
            }
        }

        public string LogText
        {
            get { return myLogText; }
        }

        public void ClearLogText()
        {
            myLogText = "";
        }

        /// <summary>
        /// Every line is kept in myLogText. It is also passed to the log window, but only while
        /// that window is open and visible.
        /// </summary>
        protected void AddLogText(string text)
        {
            myLogText += text + "\r\n";

            if (myLogWindow != null && myLogWindow.Visible)
                myLogWindow.AddLogText(text);
        }

        /// <summary>
        /// Clears the reference so AddLogText stops forwarding to the closed window.
        /// </summary>
        public void OnLogWindowClosed()
        {
            myLogWindow = null;
        }

        private void CommandOutputHandler(string text)
        {
            AddLogText(text);
        }

        private void toolStripMenuOpen_Click(object sender, EventArgs e)
        {
            if (myOpenFileDialog.ShowDialog() == DialogResult.OK)
            {
                LoadFile(myOpenFileDialog.FileName);
            }
        }

        private void myStartButton_Click(object sender, EventArgs e)
        {
            if (myRunningState == RunningState.NotRunning)
            {
                OnRunButtonPressed();
            }
        }

        /// <summary>
        /// Does nothing before a suite is loaded. It aborts the run and resets the UI straight
        /// away, then stops the running command. The worker thread may still be alive afterwards;
        /// OnRunButtonPressed waits for it before allowing a new run.
        /// </summary>
        protected void OnStopButtonPressed()
        {
            if(mySuite != null)
            {
                if (myTimer != null)
                    myTimer.Enabled = false;
                mySuite.AbortRun();
                OnRunFinished(false);
                mySuite.StopCurrentlyRunningCommand();
            }
        }

        /// <summary>
        /// For example, after Stop the state is NotRunning at once, but Start does nothing until
        /// both the worker thread and the after-run thread have finished.
        /// </summary>
        protected void OnRunButtonPressed()
        {
            // Only start new run if currently not running, nor still ending a stopped run
            if (myRunningState == RunningState.NotRunning && myNodeDict != null && myNodeDict.Count > 0
                && (myTestRunnerThread == null || !myTestRunnerThread.IsAlive) && (myAfterRunThread == null || !myAfterRunThread.IsAlive))
            {
                // Only checked test nodes are collected. WinForm subnodes are not run on their
                // own.
                myTestsToRun = new List<TestSuiteTestGroupTest>();
                foreach (TreeNode node in myNodeDict.Keys)
                {
                    if (node.Checked)
                        myTestsToRun.Add(myNodeDict[node]);
                }

                // Reset colors..
                OnRunStarted();

                myTestRunnerThread = new Thread(RunTestsWorker);
                myTestRunnerThread.Start();

                // Ticks every 1000 ms while the run lasts. OnRunFinished and OnStopButtonPressed
                // disable it.
                myTimer = new Timer(1000);
                myTimer.Elapsed += Timer_EventHandler;

                myTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Reads the settings on the worker thread just before the run. Any exception other than
        /// ThreadAbortException is shown in a message box from this thread. The finally block
        /// always starts the after-run thread, so the UI is reset even when Run throws.
        /// </summary>
        private void RunTestsWorker()
        {
            SetSuiteProperties();
            
            try
            {
                mySuite.Run(myTestsToRun);
                myWasSuccess = true;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);

                if (!(ex is ThreadAbortException))
                    MessageBox.Show("Exception: " + ex);

                myWasSuccess = false;

            }
            finally
            {
                myAfterRunThread = new Thread(DoAfterRun);
                myAfterRunThread.Start();
            }
        }

        /// <summary>
        /// Called at the start of every run, so toolbar and preference changes apply to the next
        /// run. The interactive runner is always turned off here.
        /// </summary>
        private void SetSuiteProperties()
        {
            SetSuiteAutomaticBackupProperties();
            SetSuiteDatabaseConnectionParams();

            mySuite.UseInteractiveTestRunner = false;
            mySuite.CreateMoviesForVideoTests = Settings.Default.CreateVideos;
            mySuite.VoiceInMovies = Settings.Default.VoiceInVideos;
            mySuite.VoiceSelectionForMovies = Settings.Default.VoiceSelection;
            mySuite.DisableUserConfirmations = Settings.Default.DisableUserConfirmations;
        }

        /// <summary>
        /// Example: with DBBackup, FullBackup and FullBackupOnlyOnce all on, the first run in this
        /// session makes a full backup and every later run does not. The flag is set on every run
        /// that has full backups enabled, and it is never reset while the form is open.
        /// </summary>
        private void SetSuiteAutomaticBackupProperties()
        {
            mySuite.AutomaticBackupEnabled = Settings.Default.DBBackup;
            mySuite.AutomaticBackupFilename = Settings.Default.DBBackupFileName;
            
            if(Settings.Default.DBBackup)
            {
                mySuite.AutomaticBackupFullBackup = Settings.Default.FullBackup;
                if(Settings.Default.FullBackupOnlyOnce && myFullBackupHappenedAlready)
                    mySuite.AutomaticBackupFullBackup = false;

                if(Settings.Default.FullBackup)
                    myFullBackupHappenedAlready = true;
            }
            else
            {
                // Turning DBBackup off leaves myFullBackupHappenedAlready as it was. If a full
                // backup already happened, turning DBBackup back on with the once-only option does
                // not produce another.
                mySuite.AutomaticBackupFullBackup = false;
            }
        }

        /// <summary>
        /// Copies the SQL connection settings into the suite on every run, so changes in
        /// preferences apply to the next run.
        /// </summary>
        private void SetSuiteDatabaseConnectionParams()
        {
            mySuite.DatabaseConnectionParams.UseTrustedConnection = Settings.Default.SQLUseTrustedConnection;
            mySuite.DatabaseConnectionParams.ServerName = Settings.Default.SQLServerName;
            mySuite.DatabaseConnectionParams.Username = Settings.Default.SQLUsername;
            mySuite.DatabaseConnectionParams.Password = Settings.Default.SQLPassword;
        }

        
        /// <summary>
        /// Runs on its own thread after the worker ends. On success it only resets the UI, which
        /// the runEnded message may already have done. On failure it takes the stop path, which
        /// also aborts the suite and stops the current command.
        /// </summary>
        public void DoAfterRun()
        {
            if(myWasSuccess)
                OnRunFinished(true);
            else
                OnStopButtonPressed();
        }

        /// <summary>
        /// Does nothing on each tick.
        /// </summary>
        private void Timer_EventHandler(object sender, ElapsedEventArgs e)
        {}

        private void runSelectedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OnRunButtonPressed();
        }

        private void stopToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OnStopButtonPressed();
        }

        /// <summary>
        /// Each click creates another window and points the field at it. Only the newest window
        /// receives forwarded log lines.
        /// </summary>
        private void showLogWindowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            myLogWindow = new LogWindow(this);
            myLogWindow.Show();
        }

        /// <summary>
        /// The item's Tag string "0" to "3" gives the list index. A missing file is removed from
        /// the list, which moves later entries up one slot before the menu is rebuilt.
        /// </summary>
        private void recentToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int i = Convert.ToInt32((sender as ToolStripDropDownItem).Tag);
            
            string file = Settings.Default.RecentProjects[i];
            if (File.Exists(file))
            {
                LoadFile(file);
            }
            else
            {
                Settings.Default.RecentProjects.RemoveAt(i);
                RefreshRecentProjectsInMenu();
                MessageBox.Show(this, "Scenario not exists", "Test Runner", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Keeps a most-recent-first list of at most four entries. For example, [A,B,C,D] becomes
        /// [C,A,B,D] when C is opened, and [E,C,A,B] when E is opened.
        /// </summary>
        protected void RefreshRecentProjects()
        {
            int i = Settings.Default.RecentProjects.IndexOf(myTestFilename);
            if (i != -1)
                Settings.Default.RecentProjects.RemoveAt(i);

            Settings.Default.RecentProjects.Insert(0, myTestFilename);

            while (Settings.Default.RecentProjects.Count > 4)
                Settings.Default.RecentProjects.RemoveAt(4);

            RefreshRecentProjectsInMenu();
        }

        /// <summary>
        /// Four fixed menu slots, matching the cap of four entries in RefreshRecentProjects.
        /// </summary>
        protected void RefreshRecentProjectsInMenu()
        {
            RefreshRecentProjectsInMenu(0, recent1ToolStripMenuItem);
            RefreshRecentProjectsInMenu(1, recent2ToolStripMenuItem);
            RefreshRecentProjectsInMenu(2, recent3ToolStripMenuItem);
            RefreshRecentProjectsInMenu(3, recent4ToolStripMenuItem);
        }

        /// <summary>
        /// Hides the slot when the list has no entry at that index.
        /// </summary>
        protected void RefreshRecentProjectsInMenu(int recent, ToolStripMenuItem item)
        {
            if (Settings.Default.RecentProjects.Count > recent)
            {
                item.Visible = true;
                item.Text = Settings.Default.RecentProjects[recent];
            }
            else
            {
                item.Visible = false;
            }
        }

        /// <summary>
        /// Stores the recent list, the toggles and the other settings changed while the form was
        /// open.
        /// </summary>
        private void RunnerForm_FormClosed(object sender, FormClosedEventArgs e)
        {

            Settings.Default.Save();
        }

        private void quitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Cascades only for changes the user makes. Checking a node also checks its parent and
        /// children; unchecking clears only its children, so a group stays checked when one of its
        /// tests is unchecked.
        /// </summary>
        private void myTestTree_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (!myIsUpdatingInProgress)
            {
                if (e.Node.Checked)
                    SetNodeRelatives(e.Node);
                else
                    ResetNodeRelatives(e.Node);
            }
        }

        /// <summary>
        /// Touches direct children only. When the flag is false, each child's uncheck fires
        /// AfterCheck again and clears the grandchildren. When the flag is set, as during
        /// RefreshTree, only one level is cleared.
        /// </summary>
        private void ResetNodeRelatives(TreeNode treeNode)
        {
            foreach (TreeNode child in treeNode.Nodes)
            {
                child.Checked = false;
            }
        }

        /// <summary>
        /// Sets the flag so its own changes do not cascade, then restores the earlier value so
        /// calls nested in RefreshTree keep it set. For example, checking a WinForm subnode checks
        /// its test but not the group above the test.
        /// </summary>
        private void SetNodeRelatives(TreeNode treeNode)
        {
            bool updateBackup = myIsUpdatingInProgress;

            try
            {
                myIsUpdatingInProgress = true;
                if (treeNode.Parent != null && !treeNode.Parent.Checked)
                    treeNode.Parent.Checked = true;

                foreach (TreeNode child in treeNode.Nodes)
                {
                    child.Checked = true;
                }
            }
            finally
            {
                myIsUpdatingInProgress = updateBackup;
            }
        }

        /// <summary>
        /// Index 0 selects the blank "no set" entry; index i selects SetNames[i - 1].
        /// </summary>
        private void mySetComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (mySuite != null && mySetComboBox.SelectedIndex > -1)
            {
                RefreshTree(mySetComboBox.SelectedIndex == 0 ? "" : mySuite.SetNames[mySetComboBox.SelectedIndex - 1]);
            }
        }

        /// <summary>
        /// Works by suite group order and reaches each node through myGroupNodeDict. It runs with
        /// the cascade flag set, so WinForm subnodes keep their check state.
        /// </summary>
        private void UncheckAllTreeNodes()
        {
            foreach (var item in mySuite.TestItems)
            {
                if (!(item is TestSuiteTestGroup))
                    continue;

                TestSuiteTestGroup group = item as TestSuiteTestGroup;
                TreeNode groupNode = myGroupNodeDict[group];
                groupNode.Checked = false;
                ResetNodeRelatives(groupNode);
            }
        }

        /// <summary>
        /// The flag stays set for the whole refresh and is cleared in finally, even if the suite
        /// throws. Tests of the set that have no tree node are skipped. Each one found is checked
        /// together with its group and its WinForm children.
        /// </summary>
        private void RefreshTree(string setName)
        {
            myIsUpdatingInProgress = true;
            try
            {
                UncheckAllTreeNodes();

                List<TestSuiteTestGroupTest> listOfTests = mySuite.GetTestNodesForSet(setName);

                foreach (TestSuiteTestGroupTest test in listOfTests)
                {
                    if (myTestNodeDict.ContainsKey(test))
                    {
                        myTestNodeDict[test].Checked = true;
                        SetNodeRelatives(myTestNodeDict[test]);
                    }
                }
            }
            finally
            {
                myIsUpdatingInProgress = false;
            }
            
        }

        /// <summary>
        /// Records the node even for a left click. The two items are disabled over empty space; the
        /// video item instead checks for null itself when clicked.
        /// </summary>
        private void myTestTree_MouseDown(object sender, MouseEventArgs e)
        {
            myRightClickNode = myTestTree.GetNodeAt(e.Location);

            myViewLogToolStripMenuItem.Enabled = myRightClickNode != null;
            myViewScriptoolStripMenuItem.Enabled = myRightClickNode != null;
        }

        /// <summary>
        /// For a test node: a test with no items, or whose first item is not a web test, opens its
        /// own file; otherwise every item is treated as a web test and each file is opened. A
        /// WinForm subnode opens its own file.
        /// </summary>
        private void myViewScriptoolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (myRightClickNode != null)
            {
                if (myNodeDict.ContainsKey(myRightClickNode))
                {
                    TestSuiteTestGroupTest test = myNodeDict[myRightClickNode];

                    if (test.Items == null || !(test.Items[0] is TestSuiteTestGroupTestWebTest))
                    {
                        StartFileNameProcessIfNotEmpty(test.Filename);
                    }
                    else
                    {
                        foreach (TestSuiteTestGroupTestWebTest webTest in test.Items)
                        {
                            StartFileNameProcessIfNotEmpty(webTest.Filename);
                        }

                    }
                }
                else if(mySubNodeDict.ContainsKey(myRightClickNode))
                {
                    TestSuiteTestGroupTestWinTest winTest = mySubNodeDict[myRightClickNode];
                    StartFileNameProcessIfNotEmpty(winTest.Filename);
                }

            }
        }

        /// <summary>
        /// A test with a file opens its log. A WinForm test opens the newest existing log among its
        /// subtests, judged by last write time, and opens that path directly rather than through
        /// StartFileNameProcessIfNotEmpty. A WinForm subnode opens its own log.
        /// </summary>
        private void myViewLogToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (myRightClickNode != null)
            {
                if (myNodeDict.ContainsKey(myRightClickNode))
                {
                    TestSuiteTestGroupTest test = myNodeDict[myRightClickNode];

                    if (!TxTestSuite.IsEmpty(test.Filename))
                    {
                        StartFileNameProcessIfNotEmpty(mySuite.GetTestLogFilenameWithPath(test));
                    }
                    else if (!TxTestSuite.IsEmpty(test.WinFormApplicationId))
                    {
                        // Check if there are any Win sub-nodes and show latest log
                        string latestFilename = null;
                        // MinValue means the first existing log always becomes the candidate.
                        DateTime latestDateTime = DateTime.MinValue;
                        
                        foreach (TestSuiteTestGroupTestWinTest winSubtest in test.Items)
                        {
                            string logFilename = mySuite.GetTestLogFilenameWithPath(winSubtest);
                            if (File.Exists(logFilename))                            
                            {
                                FileInfo fileInfo = new FileInfo(logFilename);
                                if (fileInfo.LastWriteTime > latestDateTime)
                                {
                                    latestFilename = logFilename;
                                    latestDateTime = fileInfo.LastWriteTime;
                                }
                            }
                        }

                        if (!TxTestSuite.IsEmpty(latestFilename))
                        {
                            Process.Start(latestFilename);
                        }
                        else
                        {
                            MessageBox.Show("No log file found for WinForm test " + test.Name);
                        }

                    }
                }
                else if (mySubNodeDict.ContainsKey(myRightClickNode))
                {
                    TestSuiteTestGroupTestWinTest winTest = mySubNodeDict[myRightClickNode];

                    if (!TxTestSuite.IsEmpty(winTest.Filename))
                    {
                        StartFileNameProcessIfNotEmpty(mySuite.GetTestLogFilenameWithPath(winTest));
                    }
                }
            }
        }

        /// <summary>
        /// Empty names are ignored silently. Other names are resolved through the suite and opened
        /// with Process.Start, or reported as missing.
        /// </summary>
        private void StartFileNameProcessIfNotEmpty(string fileName)
        {
            if (!TxTestSuite.IsEmpty(fileName))
            {
                fileName = mySuite.GetTestFilenameWithPath(fileName);
                if (File.Exists(fileName))
                    Process.Start(fileName);
                else
                    MessageBox.Show(fileName + " doesn't exist.");
            }
        }

        private void preferencesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            PreferencesForm pf = new PreferencesForm();
            pf.OpenDialog(this);
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AboutBox aboutBox = new AboutBox();
            aboutBox.ShowDialog(this);
        }

        private void myStopButton_Click(object sender, EventArgs e)
        {
            OnStopButtonPressed();
        }

        /// <summary>
        /// Keeps the status list 30 px narrower than the form. At widths of 30 or less it keeps its
        /// last width.
        /// </summary>
        private void RunnerForm_Resize(object sender, EventArgs e)
        {
            if (this.Width > 30)
                myStatusListBox.Width = this.Width - 30;
        }

        /// <summary>
        /// Flips the stored setting and mirrors it on the button. It takes effect at the next run
        /// through SetSuiteProperties and is saved when the form closes.
        /// </summary>
        private void myVideoButton_Click(object sender, EventArgs e)
        {
            Settings.Default.CreateVideos = !Settings.Default.CreateVideos;
            myVideoButton.Checked = Settings.Default.CreateVideos;
        }

        /// <summary>
        /// Same pattern as the video toggle, for the DBBackup setting read by
        /// SetSuiteAutomaticBackupProperties.
        /// </summary>
        private void myAutoBackup_Click(object sender, EventArgs e)
        {
            Settings.Default.DBBackup = !Settings.Default.DBBackup;
            myAutoBackup.Checked = Settings.Default.DBBackup;
        }

        /// <summary>
        /// Looks for the video in the process's current directory, not the test's folder. For
        /// example, a test file "C:\t\Login.xml" gives the pattern "Login.xml*.swf.html". When
        /// several files match, the first is opened after a warning. GetFiles returns full paths,
        /// and Path.Combine returns a rooted second argument unchanged.
        /// </summary>
        private void viewVideoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (myRightClickNode != null && myNodeDict.ContainsKey(myRightClickNode))
            {
                TestSuiteTestGroupTest test = myNodeDict[myRightClickNode];
                if(test.Video && !TxTestSuite.IsEmpty(test.Filename))
                {
                    string fileName = mySuite.GetTestFilenameWithPath(test.Filename);
                    
                    string currentDirectory = Directory.GetCurrentDirectory();

                    string baseName = Path.GetFileName(fileName);

                    string[] matchingFiles = Directory.GetFiles(currentDirectory, baseName + "*.swf.html", SearchOption.TopDirectoryOnly);

                    if (matchingFiles.Length == 0)
                    {
                        MessageBox.Show("No video file found.");
                        return;
                    }

                    if (matchingFiles.Length > 1)
                    {
                        MessageBox.Show("Warning: More than one potential video found, opening first one...");
                    }

                    string videoFileName = Path.Combine(currentDirectory, matchingFiles[0]);

                    if (File.Exists(videoFileName))
                        Process.Start(videoFileName);
                    else
                        MessageBox.Show(videoFileName + " doesn't exist.");
                }

            }
        }

        private void manageBackupsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OnManageBackupsClicked();
        }

        /// <summary>
        /// The form is shown before its database name and backup list are set. Any exception along
        /// the way is shown as text, and the form stays open.
        /// </summary>
        private void OnManageBackupsClicked()
        {
            try
            {
                var form = new ManageBackupsForm();

                form.Show();
                string databaseName = mySuite.GetSBOConnectedDatabaseName();
                form.DatabaseName = databaseName;
                form.LoadList(Settings.Default.DBBackupFileName);
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Holding Shift at start-up skips the restore. Otherwise the setting is read as "x,y" or
        /// "x,y,w,h"; for example "100,50,300,400" places the form at (100,50) with size 300×400.
        /// With fewer than two parts the form goes to (0,0) and keeps its designer size.
        /// </summary>
        private void RunnerForm_Load(object sender, EventArgs e)
        {
            if ((ModifierKeys & Keys.Shift) == 0)
            {
                var bounds = Settings.Default.RunnerFormInitialLocation;
                var location = new Point(0, 0);
                var size = this.Size;

                if (!string.IsNullOrWhiteSpace(bounds))
                {
                    var parts = bounds.Split(',');
                    if (parts.Length >= 2)
                        location = new Point(int.Parse(parts[0]), int.Parse(parts[1]));
                    if (parts.Length >= 4)
                        size = new Size(int.Parse(parts[2]), int.Parse(parts[3]));
                }

                this.Size = size;
                this.Location = location;
            }
        }

        /// <summary>
        /// Holding Shift while closing skips saving the bounds. When the form is maximized or
        /// minimized, RestoreBounds is saved so the normal-state position is restored next time,
        /// written in the same "x,y,w,h" form.
        /// </summary>
        private void RunnerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if ((ModifierKeys & Keys.Shift) == 0)
            {
                var location = this.Location;
                var size = this.Size;
                if (this.WindowState != FormWindowState.Normal)
                {
                    location = this.RestoreBounds.Location;
                    size = this.RestoreBounds.Size;
                }
                Settings.Default.RunnerFormInitialLocation = string.Join(",", location.X, location.Y, size.Width, size.Height);
                Settings.Default.Save();
            }
        }

        #region Delegates

        /// <summary>
        /// Signatures used to re-invoke the methods above on the UI thread.
        /// </summary>
        private delegate void SetTextCallback(string text);

        private delegate void OnRunStartedCallback();

        private delegate void OnRunFinishedCallback(bool success);

        private delegate void LogStatusHandlerCallback(TestSuiteTestGroupTest test, TxTestMessageTypeEnum mtype, string message);

        #endregion

        #region Nested type: RunningState

        /// <summary>
        /// Running lasts from OnRunStarted until the first OnRunFinished call.
        /// </summary>
        protected enum RunningState
        {
            NotRunning,
            Running
        }

        #endregion
    }

}
