/*
 * Runs XML acceptance-test scripts against a desktop application and logs each step. Start turns
 * command-line options into parameters, launches or attaches to the application, resolves each
 * script path into a sorted file list and passes each file to RunTestFile. RunTestFile picks the
 * log path, runs RunScript and writes the XML log. RunScript steps through the items under
 * tester-GUI control, dispatches each through ChooseCommandType to a typed Execute overload and
 * stops at the first failure. Most overloads record the command through CommandExecutionStarted,
 * then set its status through CommandExecutionCompleted or CommandExecutionExceptioned. Variables
 * are saved beside the script after each assignment and reloaded before each script.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Threading;
using System.IO;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Globalization;
using System.Security.Cryptography;
using System.Data;
using System.Data.Common;
using White.Core;
using White.Core.UIItems;
using White.Core.WindowsAPI;
using White.Core.UIItems.Finders;
using White.Core.UIItems.WindowItems;


using BxLibCore;
using BxTestLibrary;
using System.Data.SqlClient;
using System.Data.Odbc;




namespace TXTesterLibraryWinForm
{
    /// <summary>
    /// Holds the state of one run: the parameters, the current script path, the execution log, the
    /// list of executed commands, variables and located rows. The application, abort flag, exit
    /// code, backup path and flash writer are static, so every instance sees the same values.
    /// Creating an executor replaces the static application with the one passed in.
    /// </summary>
    public class TXTestScriptExecutor : IDisposable
    {
        /// <summary>
        /// File name of the variables store. It is placed in the directory of the current script
        /// path (or of XmlLogPath when no script is set yet), so all scripts in one directory share
        /// it. It is written as Unicode text with one name=value pair per line.
        /// </summary>
        private const string VARIA_FILE = "test.variables";
        /// <summary>
        /// Only the first '=' on a line splits it, so values may contain '=' but names may not; for
        /// example "a=b=c" loads as name "a" with value "b=c".
        /// </summary>
        private const char SEPARATOR_CHAR = '=';

        /// <summary>
        /// Automation IDs of helper buttons on the tested form. Execute(BXTestScriptClickField)
        /// reaches a grid row by clicking the select-first button once and the move-down button
        /// once for each row after the first.
        /// </summary>
        public const string BXDATAREPEATER_TESTBUTTON_SELECTFIRST = "btDataRepeaterSelectFirst";
        public const string BXDATAREPEATER_TESTBUTTON_MOVEDOWN = "btDataRepeaterMoveDown";
        public const string BXDATAREPEATER_TESTBUTTON_MOVEUP = "btDataRepeaterMoveUp";

        /// <summary>
        /// Format shared by NOW expressions and DateToString: four-digit year, two-digit month and
        /// two-digit day with no separators.
        /// </summary>
        public const string STR_DSDateFormat = "yyyyMMdd";
        
        /// <summary>
        /// Full path of the XML result log. RunTestFile sets it and the variables-file helpers use
        /// it as a fallback location before any script path is known.
        /// </summary>
        public string XmlLogPath;
        /// <summary>
        /// Receives step, highlight, pause and error callbacks from RunScript. The constructor puts
        /// a DummyTesterGUI here, and Execute(BXTestScriptCall) swaps in another dummy while called
        /// scripts run.
        /// </summary>
        public IBxTesterGUI TesterGUI;

        protected int startIndex;

        /// <summary>
        /// Stores a start line. RunScript takes its first line from TesterGUI.StartLineIndex, not
        /// from this property.
        /// </summary>
        public int StartLineIndex { get { return startIndex; } set { startIndex = value; } }
                
        /// <summary>
        /// Status and text of the command that stopped the script. RunScript prints it to the
        /// console when the script ends unsuccessfully.
        /// </summary>
        protected string myLastErrorMessage;
        protected BxTestExecutorParameters myTestParams;

        /// <summary>
        /// Text set by SendText, SetField and menu activation before an automatic screenshot.
        /// AutoSaveScreenshotIfEnabled clears it after each shot, so it applies to one image only.
        /// </summary>
        protected string myCommentForNextScreenshot;

        public bool ScreenCaptureEnabled { get { return myTestParams.ScreenCaptureEnabled; } }

        /// <summary>
        /// Static, so it is shared by every executor, including those created for Call commands.
        /// Each constructor call overwrites it.
        /// </summary>
        protected static TXTestApplication myTestApplication;
        public TXTestApplication TxApp { get { return myTestApplication; } }
        /// <summary>
        /// Maps qualified item IDs to the 1-based row found by LocateRow, or int.MinValue when
        /// nothing has been found yet. ClickField, GetFieldValue and CheckField read it to reach
        /// the current row. RunTestFile replaces this dictionary with the caller's when a caller is
        /// given.
        /// </summary>
        public Dictionary<string, int> CurrentRows = new Dictionary<string, int>();
        
        /// <summary>
        /// Path of the script being run, with corrected casing. It also names the screenshots and
        /// places the variables file.
        /// </summary>
        protected string myFile;
        protected static string myBackupPath;
        public static string LibFNResult_DatabaseName;

        private bool messageBoxButtonClicked;
        protected string myForcedComment;
        /// <summary>
        /// Incremented before each automatic screenshot and appended to the script name, so the
        /// first image gets the number 1.
        /// </summary>
        protected int myImageCounter;
        protected static StreamWriter myFlashStreamWriter;

        /// <summary>
        /// Root of the written result log. SetExecutionLogProperties copies the script header into
        /// it, and RunTestFile replaces its Items with the executed commands just before writing.
        /// </summary>
        protected BXTestScript myExecutionLog = new BXTestScript();
        /// <summary>
        /// Commands in the order they started, including ones that failed. The list is also what
        /// RunTestFile writes as the log's items.
        /// </summary>
        protected List<object> myExecutedCommands = new List<object>();

        /// <summary>
        /// Variable store keyed by names without '$'. The SubstituteVariable methods read it,
        /// SetVariable writes it and the variables file persists it between scripts.
        /// </summary>
        protected Dictionary<string, string> myVariables = new Dictionary<string, string>();

        /// <summary>
        /// Position name set by the Comment command for the next screenshot.
        /// AutoSaveScreenshotIfEnabled resets it to empty.
        /// </summary>
        protected string myCommentPosition = "";



        /// <summary>
        /// False whenever no GUI is attached, whatever the parameter says. Start also forces the
        /// parameter off for remote runs.
        /// </summary>
        protected bool DebugMode { get { return TesterGUI != null && myTestParams.DebugMode; } }

        /// <summary>
        /// Set by the /r option. When true, ChooseCommandType skips user-confirmation commands and
        /// counts them as passed.
        /// </summary>
        protected bool RemoteRun { get { return myTestParams.RemoteRun; }}

        /// <summary>
        /// When true, Start disposes the application after all script paths are processed. The
        /// full-backup path disposes it regardless.
        /// </summary>
        public bool DisposeTestApplication = true;

#region [ CTOR ]
        /// <summary>
        /// Starts with a dummy GUI because TesterGUI is always null in a newly built instance;
        /// callers replace it afterwards to get interactive stepping.
        /// </summary>
        public TXTestScriptExecutor(TXTestApplication app)
        {
            myTestApplication = app;

            if (TesterGUI == null) TesterGUI = new DummyTesterGUI();
            
            StartLineIndex = 0;
        }

        protected void DebugLog(string message) { DebugLog(message, null); }
        /// <summary>
        /// Writes through Debug.WriteLine with the context as category, so the output appears only
        /// in builds where DEBUG is defined.
        /// </summary>
        protected void DebugLog(string message, string context)
        {
            Debug.WriteLine(message, context);
        }
#endregion [ CTOR ]

        /// <summary>
        /// Sets the static flag that RunScript checks before each command. A command already
        /// running is not interrupted, and the next Start resets the flag.
        /// </summary>
        public static void RequestAbort()
        {
            theAbortRequested = true;
        }

        /// <summary>
        /// Merges saved variables into the in-memory dictionary. Saved values overwrite current
        /// ones with the same name; names absent from the file keep their values. A missing file is
        /// not an error.
        /// </summary>
        private void LoadVariablesFromFile()
        {
            // myLogPath isn't set until Run is completed which is too late when we run in in debug mode
            if (string.IsNullOrEmpty(myFile))
                myFile = XmlLogPath;

            // The directory part of the script path is used, so for a script in a tests folder the
            // store is that folder's test.variables.
            string varFile = Path.Combine(Path.GetDirectoryName(myFile), VARIA_FILE);
            
            if (!System.IO.File.Exists(varFile)) return;

            using (StreamReader sr = new StreamReader(varFile, Encoding.Unicode))
            {
                while (sr.Peek() >= 0)
                {
                    string line = sr.ReadLine();
                    // Every line must contain '='. Otherwise IndexOf returns -1 and Substring
                    // throws, which aborts loading and surfaces from RunScript.
                    if (line == null) continue;
                    int IndIgual = line.IndexOf(SEPARATOR_CHAR);
                    string key = line.Substring(0, IndIgual);
                    string value = line.Substring(IndIgual + 1);
                    // Empty values are skipped, so a "name=" line never clears a value already in
                    // memory.
                    if (!string.IsNullOrEmpty(value)) myVariables[key] = value;
                }

                sr.Close();
            }
        }
        
        /// <summary>
        /// Sava all variables to the test. variables file in the log directory, so the next script execution can read those values like crossing different scripts
        /// </summary>
        private void SaveVariableToFile()
        {
            // myLogPath isn't set until Run is completed which is too late when we run in in debug mode
            if (string.IsNullOrEmpty(myFile))
                myFile = XmlLogPath;

            // Rewrites the whole file on every call. It is called after each single assignment, so
            // the file always mirrors the dictionary minus empty values.
            string varFile = Path.Combine(Path.GetDirectoryName(myFile), VARIA_FILE);
            
            // False overwrites the file; Unicode matches the encoding the loader expects.
            using (StreamWriter sw = new StreamWriter(varFile, false, Encoding.Unicode))
            {
                foreach (KeyValuePair<string, string> entry in myVariables.Where(entry => !string.IsNullOrEmpty(entry.Value)))
                                                         {
                                                             sw.WriteLine("{0}{1}{2}", entry.Key, SEPARATOR_CHAR, entry.Value);
                                                         }
                sw.Close();
            }
        }


        /// <summary>
        /// Process result for the caller: Start resets it to 0, an invalid script path sets 99 and
        /// a failed or stopped script sets 5. The last failure written wins.
        /// </summary>
        public static int ExitCode = 0;
        public static IntPtr mainWindowHandle = Process.GetCurrentProcess().MainWindowHandle;
        /// <summary>
        /// Shared abort flag written by RequestAbort, StopRun and StopThread and read by RunScript
        /// before each command.
        /// </summary>
        protected static bool theAbortRequested = false;
        public void Start(string[] args, bool debugMode, int windowCommand, bool gui, bool runner)
        {
            Start(args, debugMode, windowCommand, gui, runner, null);
        }
        
        /// <summary>
        /// Main entry point. It parses options, prepares the application and database settings,
        /// then runs every script path in order. Only try/finally surrounds the work, so an
        /// exception from startup, a backup or a script run leaves Start, after the exit rule in
        /// the finally block has run.
        /// </summary>
        public void Start(string[] args, bool debugMode, int windowCommand, bool gui, bool runner
            , List<string> fileList
            )
        {
            myTestParams = new BxTestExecutorParameters();
            theAbortRequested = false;

            DumpPrintCommandLineArgs(args);

            ExitCode = 0;

            myTestParams.DebugMode = debugMode;
            
            // With no arguments nothing runs; only the usage box is shown.
            if (args.Length > 0)
            {
                try
                {
                    TesterGUI.Start();
                    
                    ProcessCommandLineArgs(args, myTestParams);
                    
                    // An explicit file list replaces any script chosen by the /file: option.
                    if (fileList != null) myTestParams.ScriptFileList = fileList;
                    
                    // A new application object is created only when none is shared yet; otherwise
                    // the one from the constructor is reused.
                    if (TxApp == null)
                        myTestApplication = new TXTestApplication();

                    //Prepare the connection with the test application
                    TxApp.Run();
                    TxApp.ConnectionString = myTestParams.SQLConnectionString;
                    TxApp.HANASchema = myTestParams.HANASchema;

                    // Remote runs always run without debug stepping, whatever the debugMode
                    // argument was.
                    if (myTestParams.RemoteRun) myTestParams.DebugMode = false;

                    string specLogPath = null;
                    // The second argument is taken as the log location only when its parent
                    // directory exists; otherwise logs follow the default rules in ProcessPath and
                    // RunTestFile.
                    if (args.Length > 1)
                    {
                        specLogPath = args[1];
                        if (!Directory.Exists(Path.GetDirectoryName(specLogPath))) specLogPath = null;
                    }

                    // Full-backup mode backs up the database with INIT and returns without running
                    // any script. The finally block still applies its exit rule.
                    if (myTestParams.FullBackup)
                    {
                        BackupDatabase(myTestParams, null, true, false);
                        TxApp.Dispose();
                        return;
                    }

                    if (myTestParams.ScriptFileList == null) myTestParams.ScriptFileList = new List<string>();
                    // With no list, the single /file: value is used. If that is null, ProcessPath
                    // rejects it and the exit code becomes 99.
                    if (myTestParams.ScriptFileList.Count == 0) myTestParams.ScriptFileList.Add(myTestParams.ScriptFile);

                    // The application must be running and attached before any script runs. A
                    // missing executable throws FileNotFoundException, which ends Start.
                    StartMainApplication(myTestParams);

                    string logPath = specLogPath;
                    foreach (string inPath in myTestParams.ScriptFileList)
                    {
                        string[] xmlList;

                        // ProcessPath fails only when the path is neither an existing directory
                        // nor an existing file. The path is then skipped and the remaining paths
                        // still run.
                        if (!ProcessPath(inPath, logPath, null, myTestParams, out specLogPath, out xmlList))
                        {
                            Console.WriteLine("Path " + inPath + " is invalid.");
                            ExitCode = 99;
                            continue;
                        }

                        // A false result (failed or stopped script, or a script file that
                        // vanished) ends processing of all remaining paths.
                        if (!RunTestFileList(null, myTestParams, specLogPath, xmlList))
                        {
                            //There was an error, so the ScripTesterGUI has stoped
                            break;
                        }
                        if (myFlashStreamWriter != null) myFlashStreamWriter.Close();
                    }

                    if (DisposeTestApplication) TxApp.Dispose();

                    // GUI sessions that are not in runner mode close the application only after a
                    // normal finish.
                    if (gui && !runner) System.Windows.Forms.Application.Exit();
                }
                finally
                {
                    // Sessions with neither a GUI nor runner mode always exit here, including when
                    // an exception is leaving Start.
                    if (!gui && !runner) System.Windows.Forms.Application.Exit();
                }
            }
            else
            {
                PrintUsageText();
            }
        }

        /// <summary>
        /// Launches the main tested application on the test machine if it is not running.
        /// </summary>
        /// <param name="testParams"></param>
        private void StartMainApplication(BxTestExecutorParameters testParams)
        {
            // Requires an existing executable path and throws FileNotFoundException otherwise,
            // before any process lookup.
            if (string.IsNullOrEmpty(testParams.Executable) || !File.Exists(testParams.Executable))
                throw new FileNotFoundException(testParams.Executable);

            // Processes are matched by file name without extension. For an executable named
            // app.exe, the first running "app" process is reused and no new one is started.
            Process[] prgs = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(testParams.Executable));
            var prog = prgs.FirstOrDefault();
            if (prog == null)
            {
                prog = new Process();
                prog.StartInfo.FileName = testParams.Executable;

                if (!string.IsNullOrEmpty(testParams.Arguments))
                    prog.StartInfo.Arguments = testParams.Arguments;

                prog.Start();
            }

            // The UI automation session is attached in both cases, so scripts can address windows
            // of a process started before the run.
            TxApp.App = White.Core.Application.Attach(prog);
        }

        /// <summary>
        /// Runs the files in the given order and stops at the first one that returns false,
        /// returning that false. Files before it keep their written logs.
        /// </summary>
        private bool RunTestFileList(TXTestScriptExecutor caller, BxTestExecutorParameters testParams, String specLogPath, string[] xmlList)
        {
            bool success = true;
            foreach (string xmlFile in xmlList)
            {
                success = RunTestFile(xmlFile, specLogPath, caller, testParams);
                
                if (!success)
                {
                    break;
                }

                // Without /autobackup: no backup is taken between scripts.
                if (!testParams.AutoBackup) continue;
                
                try
                {
                    // Each backup is differential and appends to the backup file rather than
                    // overwriting it.
                    BackupDatabase(testParams, xmlFile, false, true);
                }
                catch (Exception ex)
                {
                    // A failed backup becomes a plain exception naming the script, which escapes
                    // RunTestFileList and therefore Start.
                    throw new Exception("Can't backup the database after successfully executed" + xmlFile + ", " + ex.ToString());
                }
            }

            return success;
        }

        //Returns the correct case of the path
        protected string GetExactPathName(string pathName)
        {
            // Paths that do not exist come back unchanged, so RunTestFile's later File.Exists
            // check decides about them.
            if (!File.Exists(pathName) && !Directory.Exists(pathName))
                return pathName;

            var di = new DirectoryInfo(pathName);

            if (di.Parent != null)
            {
                // Rebuilds the path from the root down, asking each parent directory for the entry
                // matching the name, so the stored casing is used at every level. For example
                // "c:\tests\login.xml" becomes "C:\Tests\Login.xml" if the disk stores it that
                // way.
                return Path.Combine(GetExactPathName(di.Parent.FullName), di.Parent.GetFileSystemInfos(di.Name)[0].Name);
            }
            
            // Reached only at the root, whose name is upper-cased, so "c:\" becomes "C:\".
            return di.Name.ToUpper();
        }
        /// <summary>
        /// Runs one script file. Returns false without writing a log when the file does not exist.
        /// Without a caller it chooses the log path and writes the log afterwards; with a caller it
        /// appends a CallEnd marker instead.
        /// </summary>
        protected bool RunTestFile(string file, string specLogPath, TXTestScriptExecutor caller, BxTestExecutorParameters testParams)
        {
            file = GetExactPathName(file);

            if (!File.Exists(file)) return false;
                 
            // Read the script.
            BXTestScript ts = BXTestScript.ReadXml(file);
            var BaseDir = Path.GetDirectoryName(Path.GetFullPath(file));
            System.Diagnostics.Debug.WriteLine(ts);

            // If called directly, and not from within another script call
            if (caller == null)
            {
                // A log path with an extension is used as the log file itself. Otherwise it is
                // treated as a directory, created if needed, and the log is named after the
                // script, so directory "out" and script "Login.xml" give "out\Login.log.xml".
                if (Path.HasExtension(specLogPath)) {
                    XmlLogPath = specLogPath;
                } else {
                    if (!IsEmpty(specLogPath) && !Directory.Exists(specLogPath))
                    {
                        Directory.CreateDirectory(specLogPath);
                    }

                    XmlLogPath = Path.Combine(specLogPath, Path.GetFileNameWithoutExtension(file) + ".log.xml");
                }
            }
            else
            {
                //Make the calee use the same log, status and current rows context like the caller
                XmlLogPath = caller.XmlLogPath;
                CurrentRows = caller.CurrentRows;
                myExecutionLog = caller.myExecutionLog;
                myExecutedCommands = caller.myExecutedCommands;
            }

            myFile = file;
            // The application is told about the script before any command runs, so its lookups can
            // use it.
            TxApp.SetTestScript(ts);

            bool success = RunScript(ts);
            
            if (caller == null)
            {
                // Elapsed time is measured from ExecutedOn, which SetExecutionLogProperties stamps
                // when RunScript starts. A start at 10:00:00.000 and an end at 10:00:02.500 give
                // 2500 ms.
                if (myExecutionLog.ExecutionStatus == null) myExecutionLog.ExecutionStatus = new ExecutionStatus();
                myExecutionLog.ExecutionStatus.ExecutionMillis = (int)(DateTime.Now - myExecutionLog.ExecutionStatus.ExecutedOn).TotalMilliseconds;
                myExecutionLog.ExecutionStatus.ExecutionMillisSpecified = true;
                // The log items are a snapshot of every command recorded in the executed list so
                // far, including the failing one and any CallEnd markers.
                myExecutionLog.Items = new object[myExecutedCommands.Count];
                myExecutedCommands.CopyTo(myExecutionLog.Items);
                myExecutionLog.WriteXml(XmlLogPath);
                // The next script of the run starts a log of its own.
                myExecutedCommands.Clear();
                System.Diagnostics.Debug.WriteLine(myExecutionLog);
            }
            else
            {
                // Marks in the command list where a called script ended. ChooseCommandType ignores
                // this type when it appears in a script.
                BXTestScriptCallEnd callEnd = new BXTestScriptCallEnd();
                callEnd.Comments = "End of " + myFile;
                myExecutedCommands.Add(callEnd);
            }
                
            return success;
        }


        /// <summary>
        /// Runs a test script.
        /// </summary>
        /// <param name="ts">The test script.</param>
        public bool RunScript(BXTestScript ts)
        {
            // Variables are reloaded first, so values saved by earlier scripts or by called
            // scripts are visible to this one.
            LoadVariablesFromFile();

            bool success;
            XmlNodeList commands = null;
            if (ts == null || ts.Items == null)
            {
                commands = null;
            }

            SetExecutionLogProperties(ts);
            success = true;

            // The script is serialised again, with this namespace declaration removed, and parsed
            // so each item's XML can be shown in the GUI. commands[i] has to correspond to
            // ts.Items[i] for the display to match the executed item.
            XmlDocument doc = new XmlDocument();
            string xml = ts.ToXml();
            xml = xml.Replace("xmlns=\"http://tempuri.org/BXTestScript.xsd\"", "");
            doc.LoadXml(xml);
            commands = doc.GetElementsByTagName("BXTestScript")[0].ChildNodes;
            
            // Run the script.
            TesterGUI.SetCurrentFile(myFile);

            // Starting from the GUI's line lets a debug session resume in the middle of a script.
            int lineIndex = TesterGUI.StartLineIndex;

            for (; ts.Items != null && lineIndex < ts.Items.Length; lineIndex++)
            {
                object cmd = ts.Items[lineIndex];
                TesterGUI.DisplayNextCommand(commands[lineIndex].OuterXml);
                // The index is passed by reference, so the GUI can move the position the loop
                // continues from.
                TesterGUI.HighLightLine(lineIndex, ref lineIndex);
                // Blocks until the GUI allows the next step; with the dummy GUI used for called
                // scripts, no stepping pause is requested.
                TesterGUI.PauseThreadUntilNextCommandAllowed();

                // A stop request leaves success unchanged, but the status check after the loop
                // still reports the script as ScriptError.
                if (TesterGUI.StopRequested)
                {
                    break;
                }

                if (theAbortRequested)
                {
                    success = false;
                    break;
                }

                DebugLog("Executing " + cmd);

                // Cleared before each command so the check below sees only a thread started by
                // this command's CommandExecutionStarted.
                TxApp.AutoClickThread = null;

                // Execute the command.
                success = ChooseCommandType(ts, cmd);

                // The auto-click thread is aborted and joined only when a message-box button was
                // recorded as clicked and the thread is still alive.
                if (TxApp.AutoClickThread != null && messageBoxButtonClicked)
                {
                    if (TxApp.AutoClickThread.IsAlive)
                    {
                        TxApp.AutoClickThread.Abort();
                        TxApp.AutoClickThread.Join();
                    }
                }

                //Reset it regardless if it was executed or not.
                TxApp.AutoClickMessageBoxButton = null;

                if (!success)
                {
                    // A failing command implements IBXTestScriptCommand with a status set by
                    // CommandExecutionStarted; its text goes to the GUI and, together with the
                    // status, to the console message.
                    IBXTestScriptCommand failedCmd = (IBXTestScriptCommand)cmd;
                    TesterGUI.Error("" + lineIndex, failedCmd.ExecutionStatus.Text);
                    myLastErrorMessage = failedCmd.ExecutionStatus.Status + "\n" + failedCmd.ExecutionStatus.Text;
                    break;
                }
                TesterGUI.StepHappened();
            }

            
            
            TesterGUI.Stop();
            
            // One final automatic screenshot shows the screen as the script left it.
            AutoSaveScreenshotIfEnabled();
            
            //Close the movie stream if it was open.
            if (myFlashStreamWriter != null) myFlashStreamWriter.Close();

            // Both conditions are needed: a script ended by a stop request counts as failed even
            // though no command failed.
            if (success && !TesterGUI.StopRequested)
            {
                myExecutionLog.ExecutionStatus.Status = "OK";
            }
            else
            {
                SetExecutionStatusForScriptError();

                if (!IsEmpty(myLastErrorMessage)) Console.WriteLine(myLastErrorMessage);
                ExitCode = 5;
            }

            TesterGUI.ExecutionCompleted(success);

            return success;
        }

        /// <summary>
        /// Casts the cmd object to the correct command type and calls the appropriate Execute method.
        /// </summary>
        /// <param name="ts">The BXTestScript</param>
        /// <param name="cmd">The command to execute.</param>
        /// <returns>True if the command executed successfully.</returns>
        protected bool ChooseCommandType(BXTestScript ts, object cmd)
        {
            var success = true;
            if (cmd is BXTestScriptActivateMenu)
            {
                 success = Execute((BXTestScriptActivateMenu)cmd);
            }
            else if (cmd is BXTestScriptApplication)
            {
                 success = Execute((BXTestScriptApplication)cmd);
            }
            else if (cmd is BXTestScriptWaitEvent)
            {
                success = Execute((BXTestScriptWaitEvent)cmd);
            }
            else if (cmd is BXTestScriptCallModule)
            {
                success = Execute((BXTestScriptCallModule)cmd);
            }
            else if (cmd is BXTestScriptDumpScreen)
            {
                success = Execute((BXTestScriptDumpScreen)cmd);
            }
            else if (cmd is BXTestScriptReportScreenshot)
            {
                success = Execute((BXTestScriptReportScreenshot)cmd);
            }
            else if (cmd is BXTestScriptClickField)
            {
                success = Execute((BXTestScriptClickField)cmd);
            }
            else if (cmd is BXTestScriptSleep)
            {
                // The sleep time is in milliseconds, as Thread.Sleep takes it.
                Thread.Sleep(((BXTestScriptSleep)cmd).TimeOut);
            }
            else if (cmd is BXTestScriptSendText)
            {
                success = Execute((BXTestScriptSendText)cmd);
            }
            else if (cmd is BXTestScriptComment)
            {
                success = Execute((BXTestScriptComment)cmd);
            }
            else if (cmd is BXTestScriptCheckField)
            {
                success = Execute((BXTestScriptCheckField)cmd);
            }
            else if (cmd is BXTestScriptGetFieldValue)
            {
                success = Execute((BXTestScriptGetFieldValue)cmd);
            }
            else if (cmd is BXTestScriptSetField)
            {
                success = Execute((BXTestScriptSetField)cmd);
            }
            else if (cmd is BXTestScriptCheckForm)
            {
                success = Execute((BXTestScriptCheckForm)cmd);
            }
            else if (cmd is BXTestScriptLocateRow)
            {
                success = Execute((BXTestScriptLocateRow)cmd);
            }
            else if (cmd is BXTestScriptCheckDBValues)
            {
                // Only the database check receives the whole script as well as the command.
                success = Execute((BXTestScriptCheckDBValues)cmd, ts);
            }
            else if (cmd is BXTestScriptUserConfirmation)
            {
                if (!RemoteRun)
                {
                    success = Execute((BXTestScriptUserConfirmation)cmd);
                }
            }
            else if (cmd is BXTestScriptScreenshot)
            {
                if (ScreenCaptureEnabled)
                {
                    success = Execute((BXTestScriptScreenshot)cmd);
                }
            }
            else if (cmd is BXTestScriptCall)
            {
                success = Execute((BXTestScriptCall)cmd);
            }
            else if (cmd is BXTestScriptCallEnd)
            {
                // ignore
            }
            else if (cmd is BXTestScriptBreakPoint)
            {
                success = Execute((BXTestScriptBreakPoint)cmd);
            }
            else if (cmd is BXTestScriptSetVariable)
            {
                success = Execute((BXTestScriptSetVariable)cmd);
            }

            return success;
        }

        private void SetExecutionStatusForScriptError()
        {
           // Called only after RunScript has run SetExecutionLogProperties, which guarantees that
           // ExecutionStatus exists.
           myExecutionLog.ExecutionStatus.ScriptError = true;
           myExecutionLog.ExecutionStatus.ScriptErrorSpecified = true;
           myExecutionLog.ExecutionStatus.Status = "ScriptError";
        }


        private void TryToCloseAutomessageBox()
        {

        }

        /// <summary>
        /// Copies the script header into the log and restamps the start time. The time is reset for
        /// each script run through the same log object.
        /// </summary>
        private void SetExecutionLogProperties(BXTestScript ts)
        { 
            myExecutionLog.Name = ts.Name;
            myExecutionLog.Description = ts.Description;
            myExecutionLog.Comments = ts.Comments;
            myExecutionLog.TypeSafe = ts.TypeSafe;
            myExecutionLog.TypeSafeSpecified = ts.TypeSafeSpecified;

            if (myExecutionLog.ExecutionStatus == null)
            {
                myExecutionLog.ExecutionStatus = new ExecutionStatus();
            }

            myExecutionLog.ExecutionStatus.ExecutedOn = DateTime.Now;
            myExecutionLog.ExecutionStatus.ExecutedOnSpecified = true;
        }


        /// <summary>
        /// Must be the first call in each Execute overload. It creates the status if needed,
        /// appends the command to the executed list (so even failing commands are logged) and
        /// stamps the start time used for durations. Commands with an AutoMsgBox value also set the
        /// button to click and start a helper thread that RunScript checks afterwards.
        /// </summary>
        protected void CommandExecutionStarted(IBXTestScriptCommand cmd)
        {
            if ( cmd.ExecutionStatus == null)
            {
                cmd.ExecutionStatus = new ExecutionStatus();
            }

            if (myTestParams.DebugToConsole) Console.WriteLine(cmd.ToString());

            myExecutedCommands.Add(cmd);

            cmd.ExecutionStatus.ExecutedOn = DateTime.Now;
            cmd.ExecutionStatus.ExecutedOnSpecified = true;

            if (!(cmd is IBXTestScriptCommandWithAutoMsgBoxAndTraceEvents)) return;
            
            var ca = cmd as IBXTestScriptCommandWithAutoMsgBoxAndTraceEvents;

            string autoMsgBox = ca.AutoMsgBox;
            if (!IsEmpty(autoMsgBox))
            {
                // The button text stays set until RunScript or CommandExecutionExceptioned clears
                // it after the command.
                TxApp.AutoClickMessageBoxButton = autoMsgBox;
                DebugLog("AutoClickMessageBoxButton set to " + autoMsgBox, "CommandExecutionStarted");

                TxApp.AutoClickThread = new Thread(TryToCloseAutomessageBox);
                TxApp.AutoClickThread.Start();
            }

            if (ca.TraceEventsSpecified)
            {
                DebugLog("TraceEvents set to " + ca.TraceEvents , "CommandExecutionStarted");
            }
        }
        
        /// <summary>
        /// Called at the end of a successful command. A thrown CheckpointFailureException lands in
        /// the command's own catch block and is mapped like any checkpoint failure.
        /// </summary>
        protected void CommandExecutionCompleted(IBXTestScriptCommand cmd)
        {
            var errorBxEvent = FindERROREvent();
            if (errorBxEvent != null)
            {
                throw new CheckpointFailureException(string.Format("Bx exception occured: {0}", cmd));
            }

            SetExecutionStatusForOK(cmd);
        }

        private static void SetExecutionStatusForOK(IBXTestScriptCommand cmd)
        {
            cmd.ExecutionStatus.Status = "OK";
            // Duration is measured from the ExecutedOn stamp set in CommandExecutionStarted; a
            // start at 12:00:01.200 and an end at 12:00:01.950 give 750 ms.
            cmd.ExecutionStatus.ExecutionMillis = (int)(DateTime.Now - cmd.ExecutionStatus.ExecutedOn).TotalMilliseconds;
            cmd.ExecutionStatus.ExecutionMillisSpecified = true;
        }

        protected BxItemEvent FindERROREvent()
        {
            return null;
        }

        /// <summary>
        /// Maps an exception to the command's status and returns the value RunScript uses to
        /// continue or stop. CheckpointFailureException and ScriptErrorException become Warning and
        /// true when ignoreError is set, and CheckpointFailure or ScriptError with false when it is
        /// not. Any other exception becomes ProgramError and false, whatever ignoreError says.
        /// </summary>
        protected bool CommandExecutionExceptioned(bool ignoreError, IBXTestScriptCommand cmd, Exception e)
        {
            //Stop on this only if the execution is stopped.
            if (e is ThreadAbortException)
            {
                // A thread abort is rethrown so the executing thread actually ends instead of the
                // abort being recorded as a command result.
                throw e;
            }

            cmd.ExecutionStatus.Text = e.Message;
            cmd.ExecutionStatus.ExecutionMillis = (int) (DateTime.Now - cmd.ExecutionStatus.ExecutedOn).TotalMilliseconds;
            cmd.ExecutionStatus.ExecutionMillisSpecified = true;

            // Cleared so a pending auto-click button is not carried over to the next command after
            // a failure.
            TxApp.AutoClickMessageBoxButton = null;

            bool success = true;

            if (e != null)
            {
                if (e is CheckpointFailureException)
                {
                    if (ignoreError)
                    {
                        SetExecutionStatusForWarning(cmd);
                    }
                    else
                    {
                        SetExecutionStatusForCheckpointFailure(cmd);
                        success = false;
                    }
                }
                else if (e is ScriptErrorException)
                {
                    if (ignoreError)
                    {
                        SetExecutionStatusForWarning(cmd);
                    }
                    else
                    {
                        SetExecutionStatusForScriptError(cmd);
                        success = false;
                    }
                }
                else
                {
                    SetExecutionStatusForProgramError(cmd, e);
                    success = false;
                }
            }

            return success;
        }

        private static void SetExecutionStatusForProgramError(IBXTestScriptCommand cmd, Exception e)
        {
            cmd.ExecutionStatus.ProgramError = true;
            cmd.ExecutionStatus.ProgramErrorSpecified = true;

            cmd.ExecutionStatus.Status = "ProgramError";
            // The full exception text, including the stack trace, replaces the message in the
            // status.
            cmd.ExecutionStatus.Text = e.ToString();
        }

        private static void SetExecutionStatusForScriptError(IBXTestScriptCommand cmd)
        {
            cmd.ExecutionStatus.ScriptError = true;
            cmd.ExecutionStatus.ScriptErrorSpecified = true;
            cmd.ExecutionStatus.Status = "ScriptError";
        }

        private static void SetExecutionStatusForCheckpointFailure(IBXTestScriptCommand cmd)
        {
            cmd.ExecutionStatus.CheckpointFailure = true;
            cmd.ExecutionStatus.CheckpointFailureSpecified = true;
            cmd.ExecutionStatus.Status = "CheckpointFailure";
        }

        private static void SetExecutionStatusForWarning(IBXTestScriptCommand cmd)
        {
            cmd.ExecutionStatus.Warning = true;
            cmd.ExecutionStatus.WarningSpecified = true;
            cmd.ExecutionStatus.Status = "Warning";
        }

        /// <summary>
        /// Runs the script or scripts at the command's path as part of this script. The result is
        /// ProcessPath's answer; a called script that fails fails the command. An unresolvable
        /// path leaves xmlList null, so the run throws and the command ends through
        /// CommandExecutionExceptioned.
        /// </summary>
        public bool Execute(BXTestScriptCall cmd)
        {
            try
            {
                CommandExecutionStarted(cmd);

                string specLogPath = null, logPath = null;

                string[] xmlList;

                bool succ = ProcessPath(cmd.Path, logPath, this, myTestParams, out specLogPath, out xmlList);

                var prevGUI = TesterGUI;
                // The called scripts run with a dummy GUI in place of this executor's GUI, so
                // their steps are not highlighted or paused. The saved GUI is put back once
                // RunTestFileList returns or throws.
                TesterGUI = new DummyTesterGUI();

                // The new executor runs the called scripts with this one as the caller, so they
                // take this executor's log path, rows, log and command list.
                try
                {
                    using (var execOfCall = new TXTestScriptExecutor( TxApp))
                    {
                        execOfCall.myTestParams = myTestParams;
                        if (!execOfCall.RunTestFileList(this, myTestParams, specLogPath, xmlList))
                            throw new ScriptErrorException("Called script failed: " + cmd.Path);
                    }
                }
                finally
                {
                    TesterGUI = prevGUI;
                }

                CommandExecutionCompleted(cmd);

                return succ;
            }
            catch (Exception e)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, e);
            }
        }
        /// <summary>
        /// Collects the module parameters under upper-case names; a duplicate name makes Add throw.
        /// A command without parameters throws "Unknown module". Both cases are passed with
        /// ignoreError false, so they end as ProgramError.
        /// </summary>
        public bool Execute(BXTestScriptCallModule cmd)
        {
            try
            {
                CommandExecutionStarted(cmd);

                Dictionary<string, string> parameters = new Dictionary<string, string>();

                if (cmd.Parameter != null)
                {
                    foreach (BXTestScriptCallModuleParameter p in cmd.Parameter)
                    {
                        parameters.Add(p.Name.ToUpper(), p.Value);
                    }
                }
                else
                {
                    throw new Exception("Unknown module: " + cmd.ModuleName);
                }

                CommandExecutionCompleted(cmd);

                return true;
            }
            catch (Exception e)
            {
                return CommandExecutionExceptioned(false, cmd, e);
            }
        }

        public bool Execute(BXTestScriptActivateMenu cmd)
        {
            try
            {
                CommandExecutionStarted(cmd);
                
                // A screenshot is taken only when automatic screenshots are on and interactive
                // menus are off.
                if (myTestParams.AlwaysTakeScreenShots)
                {
                    if (!myTestParams.UseInteractiveMenus)
                    {
                        myCommentForNextScreenshot = "Activate menu " + cmd.Comments + " (UID: " + cmd.MenuID + ")";
                        AutoSaveScreenshotIfEnabled();
                    }
                }

                CommandExecutionCompleted(cmd);

                return true;
            }
            catch (Exception e)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, e);
            }
        }

        /// <summary>
        /// Shows a modal Yes/No box with the command message. No becomes a checkpoint failure that
        /// the ignore flag cannot downgrade, because ignoreError is passed as false.
        /// </summary>
        public bool Execute(BXTestScriptUserConfirmation cmd)
        {
            try
            {
                CommandExecutionStarted(cmd);

                DialogResult r = MessageBox.Show("IS THIS VALID?\n\n" + cmd.Message, "User Confirmation", MessageBoxButtons.YesNo);
                if (r == DialogResult.No)
                {
                    throw new CheckpointFailureException(string.Format("\"{0}\" is not valid.", cmd.Message));
                }

                CommandExecutionCompleted(cmd);

                return true;
            }
            catch (Exception e)
            {
                return CommandExecutionExceptioned(false, cmd, e);
            }
        }

        public bool Execute(BXTestScriptCallEnd cmd)
        {
            try
            {
                CommandExecutionStarted(cmd);

                CommandExecutionCompleted(cmd);

                return true;
            }
            catch (Exception e)
            {
                return CommandExecutionExceptioned(false, cmd, e);
            }
        }

        //Since the user has to be asked to continue for each breakpoint this command probably woulnd't be suitable for a fully automated test.
        public bool Execute(BXTestScriptBreakPoint cmd)
        {
            try
            {
                CommandExecutionStarted(cmd); 

                DialogResult r = MessageBox.Show("BreakPoint occured. Press OK to continue, Cancel to stop the script.", "Breakpoint", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                if (r == DialogResult.Cancel) return false;

                CommandExecutionCompleted(cmd);

                return true;
            }
            catch (Exception e)
            {
                return CommandExecutionExceptioned(false, cmd, e);
            }
        }


        
        
        /// <summary>
        /// Does nothing unless always-take-screenshots is on. The image name is the script file
        /// name plus the counter plus ".png", without a directory, so a script "C:\t\Login.xml"
        /// yields "Login.xml3.png" in the process's current directory for the third image.
        /// </summary>
        public void AutoSaveScreenshotIfEnabled()
        {
            if (!myTestParams.AlwaysTakeScreenShots) return;
            string realFile = Path.GetFileName(myFile + ++myImageCounter + ".png");
            SaveScreenshot(null, realFile);

            myCommentForNextScreenshot = null;
            myCommentPosition = "";

            if (myFlashStreamWriter != null) myFlashStreamWriter.Flush();
        }

        //Change the image properties of the executed script or make a new screenshot.
        public void SaveScreenshot(Window form, string file)
        {
            int top = Screen.PrimaryScreen.Bounds.Top;
            int left = Screen.PrimaryScreen.Bounds.Left;
            int height = Screen.PrimaryScreen.Bounds.Height;
            int width = Screen.PrimaryScreen.Bounds.Width;
            Size screenSize = new Size(width, height);

            using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                try
                {
                    g.CopyFromScreen(left, top, 0, 0, screenSize, CopyPixelOperation.SourceCopy);
                }
                catch (Exception e)
                {
                    DebugLog("Can't make screenshot.\n" + e.ToString());
                    return;
                }

                if (IsEmpty(file)) file = "screenshot.png";

                bitmap.Save(file, ImageFormat.Png);
            }
        }

        public bool Execute(BXTestScriptScreenshot cmd)
        {
            try
            {
                CommandExecutionStarted(cmd);
                
                // The form lookup runs first, so an unknown form type fails the command before any
                // image is taken.
                Window form = TxApp.GetForm(cmd.FormType);
                SaveScreenshot(form, cmd.File);

                CommandExecutionCompleted(cmd);

                return true;
            }
            catch (Exception e)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, e);
            }
        }

        /// <summary>
        /// For each variable, replaces "$name" and, for a name in braces, every bare occurrence of
        /// the name, so {"ID":"7"} turns "$ID" into "7" and leaves "VALID", and {"{ID}":"7"} turns
        /// "{ID}" into "7". Entries holding
        /// "&lt;&lt;NO DATA&gt;&gt;" are skipped, leaving their names in the text. When names
        /// overlap, the dictionary's enumeration order decides which replacement wins.
        /// </summary>
        public static string SubstituteVariable(string text, Dictionary<string, string> variables)
        {
            if (string.IsNullOrEmpty(text)) return text;

            foreach (KeyValuePair<string, string> entry in variables) {
                if (entry.Value != "<<NO DATA>>")
                {
                    text = text.Replace("$" + entry.Key, entry.Value);
                    if (entry.Key.StartsWith("{") && entry.Key.EndsWith("}")) text = text.Replace(entry.Key, entry.Value);
                }
            }

            return text;
        }

        public string SubstituteVariable(string text)
        {
            return SubstituteVariable(text, myVariables);
        }

        /// <summary>
        /// Sends text to the application. With ToWinForm set, the whole text goes through SendKeys.
        /// Otherwise the text is split on braces and each piece is sent either as a special key or
        /// as literal text after variable lookup. NOW expressions are evaluated first and written
        /// back into the command.
        /// </summary>
        public bool Execute(BXTestScriptSendText cmd)
        {
            try
            {
                CommandExecutionStarted(cmd);

                cmd.Text = EvaluateValueExpression(cmd.Text);

                if (cmd.ToWinFormSpecified && cmd.ToWinForm)
                {
                    // Flushing before and after makes the send happen while this command runs
                    // rather than spilling into the next one.
                    SendKeys.Flush();
                    SendKeys.SendWait(cmd.Text);
                    SendKeys.Flush();
                }
                else
                {
                    string displayText = "";
                    // Braces only split the pieces, so "abc{TAB}{ENTER}" gives "abc", "TAB" and
                    // "ENTER", and literal braces cannot be typed this way.
                    var msgs = cmd.Text.Split(new[] { '{', '}' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string msg in msgs)
                    {
                        if (IsEmpty(msg)) continue;

                        // The enum's default value means "no special key". Only the names listed
                        // below are mapped, and each must match exactly in upper case.
                        var key = default(KeyboardInput.SpecialKeys); //Initialize with non value specifiers for tab, arrow etc.

                        string textToSend = msg;

                        //Check for "special" commands that specify behaviour
                        switch (msg)
                        {
                            case "TAB":
                                key = KeyboardInput.SpecialKeys.TAB;
                                break;
                            case "DOWN":
                                key = KeyboardInput.SpecialKeys.DOWN;
                                break;
                            case "UP":
                                key = KeyboardInput.SpecialKeys.UP;
                                break;
                            case "ESC":
                                key = KeyboardInput.SpecialKeys.ESCAPE;
                                break;
                            case "ENTER":
                                key = KeyboardInput.SpecialKeys.RETURN;
                                break;
                            case "RIGHT":
                                key = KeyboardInput.SpecialKeys.RIGHT;
                                break;
                            case "LEFT":
                                key = KeyboardInput.SpecialKeys.LEFT;
                                break;
                            case "F1":
                                key = KeyboardInput.SpecialKeys.F1;
                                break;
                            case "F2":
                                key = KeyboardInput.SpecialKeys.F2;
                                break;
                            case "F3":
                                key = KeyboardInput.SpecialKeys.F3;
                                break;
                            case "F4":
                                key = KeyboardInput.SpecialKeys.F4;
                                break;
                            case "F5":
                                key = KeyboardInput.SpecialKeys.F5;
                                break;
                            case "F6":
                                key = KeyboardInput.SpecialKeys.F6;
                                break;
                            case "F7":
                                key = KeyboardInput.SpecialKeys.F7;
                                break;
                            case "F8":
                                key = KeyboardInput.SpecialKeys.F8;
                                break;
                            case "F9":
                                key = KeyboardInput.SpecialKeys.F9;
                                break;
                            case "F10":
                                key = KeyboardInput.SpecialKeys.F10;
                                break;
                            case "F11":
                                key = KeyboardInput.SpecialKeys.F11;
                                break;
                            case "F12":
                                key = KeyboardInput.SpecialKeys.F12;
                                break;
                            default:
                                // Plain text is looked up as a variable. With variable "abc"
                                // holding "xyz", "${abc}" becomes "${xyz}" and then "xyz". Text
                                // that matches no variable survives unchanged once the "$", "{"
                                // and "}" characters are stripped.
                                textToSend = SubstituteVariable("${" + textToSend + "}");
                                textToSend = textToSend.Replace("$", "").Replace("{", "").Replace("}", "");
                                break;
                        }

                        if (key != default(KeyboardInput.SpecialKeys))
                        {
                            // Special keys go through SendKey and are shown as "{TAB}" and the
                            // like in the screenshot comment; the emptied text that follows sends
                            // nothing further.
                            TxApp.SendKey(key);
                            displayText += "{" + textToSend + "}";
                            textToSend = string.Empty;
                        }

                        if (!textToSend.Contains("$"))
                        {
                            TxApp.SendText(textToSend);

                            displayText += textToSend;
                        }

                        DebugLog("Sending Text [" + textToSend + "]", "Execute(BXTestScriptSendText)");
                    }

                    // The collected text labels the automatic screenshot taken just after, which
                    // then clears it.
                    myCommentForNextScreenshot = "*SENDTEXT*" + displayText;
                }

                AutoSaveScreenshotIfEnabled();

                CommandExecutionCompleted(cmd);

                return true;
            }
            catch (Exception e)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, e);
            }
        }

        /// <summary>
        /// Clicks an item by automation ID. With Row set, it instead clicks the grid helper
        /// buttons: select-first once, then move-down row-1 times. Row 3 gives one select-first
        /// click and two move-down clicks. Row 0 takes the row from CurrentRows under the plain
        /// item ID, which throws when that key is missing. The screenshot is taken before clicking.
        /// </summary>
        public bool Execute(BXTestScriptClickField cmd)
        {
            try
            {
                CommandExecutionStarted(cmd);

                TXTestCommandContext ctx = new TXTestCommandContext(TxApp, cmd.FormType, cmd.ItemID, cmd.Column, cmd.Row, cmd.RowSpecified, null, CurrentRows, myVariables);
                
                AutoSaveScreenshotIfEnabled();

                //Normal control
                SearchCriteria searchById = SearchCriteria.ByAutomationId(cmd.ItemID);
                IUIItem item = TxApp.Window.Get(searchById);

                if (!cmd.RowSpecified)
                {
                    item.Click();
                }
                else
                {
                    //Grid cell
                    searchById = SearchCriteria.ByAutomationId(BXDATAREPEATER_TESTBUTTON_SELECTFIRST);
                    item = TxApp.Window.Get(searchById);
                    item.Click();
                    searchById = SearchCriteria.ByAutomationId(BXDATAREPEATER_TESTBUTTON_MOVEDOWN);
                    var row = cmd.Row == 0 ? CurrentRows[ctx.QualifiedItemID] : cmd.Row;
                    for (var i = 1; i < row; i++)
                    {
                        item = TxApp.Window.Get(searchById);
                        item.Click();
                    }
                }
                CommandExecutionCompleted(cmd);

                return true;
            }
            catch (Exception e)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, e);
            }
        }

        /// <summary>
        /// Converts the modifier text to a number: a numeric string is returned as parsed, "ctrl"
        /// gives 0, "alt" 1, "shift" 2 and any other word 3, matched case-insensitively. An empty
        /// modifier gives 0, the same as "ctrl".
        /// </summary>
        private static int getClickModifier(BXTestScriptClickField cmd)
        {
            int iModifier = 0;
            if (string.IsNullOrEmpty(cmd.Modifier)) return 0;
            if (Int32.TryParse(cmd.Modifier, out iModifier)) return iModifier;
            switch (cmd.Modifier.ToLower())
            {
                case "ctrl":
                    iModifier = 0;
                    break;
                case "alt":
                    iModifier = 1;
                    break;
                case "shift":
                    iModifier = 2;
                    break;
                default:
                    iModifier = 3;
                    break;
            }
            return iModifier;
        }



        /// <summary>
        /// Unlike StartMainApplication, always starts a new process, even when one with the same
        /// name is running, and attaches the automation session to it.
        /// </summary>
        public bool Execute(BXTestScriptApplication cmd)
        {
            try
            {
                CommandExecutionStarted(cmd);

                if (string.IsNullOrEmpty(cmd.Launch) || !File.Exists(cmd.Launch)) throw new FileNotFoundException(cmd.Launch);

                Process prog = new Process();
                prog.StartInfo.FileName = cmd.Launch;

                if (!string.IsNullOrEmpty(cmd.Arguments))
                    prog.StartInfo.Arguments = cmd.Arguments;

                prog.Start();

                TxApp.App = White.Core.Application.Attach(prog);

                CommandExecutionCompleted(cmd);

                return true;
            }
            catch (Exception e)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, e);
            }
        }

        /// <summary>
        /// Runs the command's query after variable substitution. With Variable set, it compares the
        /// stored variable (as found value) with the first column of the first row using the
        /// command's operator. With ErrorIfFound set, it also checks whether any row came back:
        /// true fails when rows exist and false fails when none do.
        /// </summary>
        public bool Execute(BXTestScriptCheckDBValues cmd, BXTestScript testScript)
        {
            try
            {
                CommandExecutionStarted(cmd);

                // The connection from the application object is disposed when the block ends,
                // whatever happens.
                using (var dbConnection = TxApp.DBConnection)
                {

                    var myQuery = SubstituteVariable(cmd.Query);

                    // The global database-type flag selects an ODBC command or a SqlClient command
                    // on the same connection.
                    var dbCommand = BxCoreUtility.DBTYPE_HANA ? (DbCommand) new OdbcCommand(myQuery, dbConnection as OdbcConnection) 
                                                : new SqlCommand(myQuery, dbConnection as SqlConnection);

                    DebugLog("Executing query: " + myQuery);

                    // Only the SqlClient connection is opened here; the ODBC one is used in
                    // whatever state TxApp.DBConnection returns it.
                    if (!BxCoreUtility.DBTYPE_HANA) dbConnection.Open();

                    // CloseConnection makes closing the reader close the connection too.
                    var dataReader = dbCommand.ExecuteReader(CommandBehavior.CloseConnection);

                    // Row presence is captured before reading, so the ErrorIfFound checks below do
                    // not depend on the Read call.
                    var count = dataReader.HasRows ? 1 : 0;
                    if (!string.IsNullOrEmpty(cmd.Variable))
                    {
                        object value = null;
                        if (dataReader.Read())
                        {
                            if (BxCoreUtility.DBTYPE_HANA)
                            {
                                value = dataReader.GetValue(0);
                            }
                            else
                            {
                                // GetSqlValue returns SqlTypes values, so a database NULL becomes
                                // the text "Null" in the comparison, while the ODBC path's DBNull
                                // turns into an empty string.
                                value = (dataReader as SqlDataReader).GetSqlValue(0);
                            }
                            // A variable name that is not in the dictionary throws
                            // KeyNotFoundException, which ends as ProgramError even with
                            // IgnoreError set.
                            compare(myVariables[cmd.Variable], value.ToString(), cmd.Op);
                        }
                    }

                    dataReader.Close();

                    if (cmd.ErrorIfFoundSpecified && cmd.ErrorIfFound && count > 0)
                        throw new CheckpointFailureException("The result table has at least one row.");

                    if (cmd.ErrorIfFoundSpecified && !cmd.ErrorIfFound && count == 0)
                        throw new CheckpointFailureException("The result table has no row.");
                       
                }

                CommandExecutionCompleted(cmd);

                return true;
            }
            catch (Exception e)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, e);
            }
        }

        //Prints all textboxes in a screen.
        public bool Execute(BXTestScriptDumpScreen cmd)
        {
            try
            {
                CommandExecutionStarted(cmd);

                if (cmd.TimeOutSpecified && 0 < cmd.TimeOut) Thread.Sleep(cmd.TimeOut);

                Console.WriteLine(">>>>" + cmd.Comments);
                foreach (IUIItem i in TxApp.Window.Items)
                {
                    var fullname = i.GetType().ToString();
                    fullname = fullname.Substring(fullname.LastIndexOf('.'));

                    Console.WriteLine(i.Id + "\t\t" + fullname);
                }
                Console.WriteLine("<<<<");

                CommandExecutionCompleted(cmd);

                return true;
            }
            catch (Exception e)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError , cmd, e);
            }
        }

        /// <summary>
        /// Runs a query (after variable substitution and NOW evaluation) and turns the first row
        /// into variables named after the columns. An empty result gives one entry mapping the name
        /// to "&lt;&lt;NO DATA&gt;&gt;", which SubstituteVariable ignores.
        /// </summary>
        protected Dictionary<string, string> GetVariablesFromSQL(string name, string squery)
        {
            var variables = new Dictionary<string, string>();
            squery = SubstituteVariable(squery);
            squery = EvaluateValueExpression(squery);
            using (var dbConnection = TxApp.DBConnection)
            {
                var dbCommand = BxCoreUtility.DBTYPE_HANA ? (DbCommand)new OdbcCommand(squery, dbConnection as OdbcConnection) 
                                            : new SqlCommand(squery, dbConnection as SqlConnection);

                DebugLog("Executing query: " + squery);

                // Opened unconditionally here, unlike in the database check, because the command
                // type depends only on the global flag.
                dbConnection.Open();

                var dataReader = dbCommand.ExecuteReader(CommandBehavior.CloseConnection);

                if (!dataReader.HasRows)
                {
                    variables.Add(name, "<<NO DATA>>");
                    return variables;
                }

                string firstPart = "";
                string lastPart = "";
                // A name such as "${cust}" splits into "${cust" and "}", giving keys like
                // "${cust.NAME}". Any other form leaves both parts empty, so "cust" gives ".NAME".
                if (name.StartsWith("${") && name.EndsWith("}"))
                {
                    firstPart = name.Substring(0, name.Length - 1);
                    lastPart = name.Substring(name.Length - 1);
                }
                
                // Only the first row is read; later rows are ignored. A repeated column name makes
                // Add throw.
                dataReader.Read();

                for (int i = 0; i < dataReader.FieldCount; i++)
                {
                    variables.Add(firstPart + "." + dataReader.GetName(i) + lastPart, dataReader.GetValue(i).ToString());
                }

                dataReader.Close();
            }

            return variables;
        }

        /// <summary>
        /// Assigns a variable from a query or from a value. A missing name is a checkpoint failure.
        /// The query takes priority over the value, and having neither is a script error. The value
        /// is run through NOW evaluation first and written back into the command.
        /// </summary>
        public bool Execute(BXTestScriptSetVariable cmd)
        {
            try
            {
                CommandExecutionStarted(cmd);

                if (cmd.Value != null) cmd.Value = EvaluateValueExpression(cmd.Value);

                if (!IsEmpty(cmd.Name))
                {
                    if (!IsEmpty(cmd.SQLSelect))
                    {
                        var subst = GetVariablesFromSQL(cmd.Name, cmd.SQLSelect);
                        // Each column is stored separately through SetVariable, so the variables
                        // file is rewritten once per column.
                        foreach (var variable in subst)
                        {
                            SetVariable(variable.Key, variable.Value);
                        }
                    }
                    else if (!IsEmpty(cmd.Value))
                    {
                        SetVariable(cmd.Name, cmd.Value);
                    }
                    else
                    {
                        throw new ScriptErrorException("No SQLSelect or Value defined for Variable.");
                    }
                }
                else
                {
                    throw new CheckpointFailureException("No Name defined for Variable.");
                }

                CommandExecutionCompleted(cmd);

                return true;
            }
            catch (Exception e)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, e);
            }
        }

        /// <summary>
        /// Finds the row of a list item whose columns match the command's conditions and stores its
        /// number in CurrentRows for later row-based commands. Count picks the n-th match (default
        /// 1), and SearchAscending defaults to top-down. An empty locator changes nothing and the
        /// command succeeds.
        /// </summary>
        public bool Execute(BXTestScriptLocateRow cmd)
        {
            try
            {
                CommandExecutionStarted(cmd);

                var ctx = new TXTestCommandContext(TxApp, cmd.FormType, cmd.ItemID, cmd.Column, cmd.Row, cmd.RowSpecified, null, CurrentRows, myVariables);

                // Any problem the context recorded in its Exception property is rethrown here, so
                // it goes through the normal error mapping.
                if (ctx.Exception != null) throw ctx.Exception;

                var locator = new RowLocator(cmd, this);
                if (!locator.IsEmpty)
                {
                    var rowFirst = 1; 
                    if (cmd.RowSpecified) rowFirst = ctx.Row + 1;

                    // A placeholder of int.MinValue marks the item as not located until the search
                    // result replaces it.
                    if (!CurrentRows.ContainsKey(ctx.QualifiedItemID)) CurrentRows.Add(ctx.QualifiedItemID, int.MinValue);

                    // The row list is read as XML from the item's Name property.
                    CurrentRows[ctx.QualifiedItemID] = LocateListViewRow(ctx.Item.Name, locator, cmd.CountSpecified ? cmd.Count : 1,
                        !cmd.SearchAscendingSpecified || cmd.SearchAscending);

                    // Not-found results come back as int.MinValue, so any value of zero or below
                    // is treated as a failed search.
                    if (CurrentRows[ctx.QualifiedItemID] <= 0)
                    {
                        throw new CheckpointFailureException("No row found for " + locator.ConditionAsString + " " + ctx);
                    }
                }
                CommandExecutionCompleted(cmd);

                return true;
            }
            catch (Exception e)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, e);
            }
        }

        public string ToValueString(Object v)
        {
            return ToString(v);
        }

        /// <summary>
        /// All '$' characters are removed from the name, so "$X" and "X" address the same variable
        /// and "${a.B}" is stored as "{a.B}". The variables file is rewritten after every
        /// assignment.
        /// </summary>
        protected void SetVariable(string variable, string value)
        {
            variable = variable.Replace("$", "");
            myVariables[variable] = value;
            SaveVariableToFile();
            DebugLog($"Variable {variable} set to {value}");
        }

        /// <summary>
        /// Parses list content where each child element of the root is a row, numbered from 1 in
        /// document order, and each of its child nodes is a column.
        /// "&lt;rows&gt;&lt;r&gt;&lt;A&gt;1&lt;/A&gt;&lt;B&gt;x&lt;/B&gt;&lt;/r&gt;&lt;r&gt;&lt;A&gt;2&lt;/A&gt;&lt;/r&gt;&lt;/rows&gt;"
        /// gives row 1 {A:1, B:x} and row 2 {A:2}. A repeated column name keeps its first value,
        /// and content that is not XML makes LoadXml throw.
        /// </summary>
        private Dictionary<int, Dictionary<string, string>> GetListViewContents(string content)
        {

            //Try to parse the content as XML
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(content);
            var result = new Dictionary<int, Dictionary<string, string>>();
            int rNo = 1;
            foreach (XmlElement n in xml.DocumentElement)
            {
                Dictionary<string, string> columns = new Dictionary<string, string>();
                foreach (XmlNode cNode in n.ChildNodes)
                {
                    if (!columns.ContainsKey(cNode.Name)) columns.Add(cNode.Name, cNode.InnerText);
                }
                result.Add(rNo, columns);
                rNo++;
            }
            return result;
        }

        //Return the row number starting with 1. If the row is not present return -1
        private int LocateListViewRow(string content, RowLocator locator, int instance, bool searchAscending)
        {
            int index = 0;

            var rows = GetListViewContents(content);

            var keys = rows.Keys.ToList();
            if (searchAscending) keys.Sort();
            else keys.Sort((a, b) => -1 * a.CompareTo(b));

            foreach (int row in keys)
            {
                var columns = rows[row];

                if (locator.Matches(columns))
                {
                    index++;
                    if (index == instance)
                    {
                        return row;
                    }
                }
            }            
            
            return int.MinValue;
        }

        /// <summary>
        /// Takes a column from the row-th row in ascending order, so row 3 of five rows reads the
        /// third. A row beyond the count throws, and a row of 0 or less fails on the index. With a
        /// regex, the first group is used when the pattern has one, otherwise the whole match:
        /// "(\d+) pcs" on "12 pcs" gives "12". No match raises MissingFieldException.
        /// </summary>
        private void ExtractListViewValue(string content, string column, string regexPattern, int row, out string value)
        {
            //Try to parse the content as XML
            var rows = GetListViewContents(content);

            var keys = rows.Keys.ToList();
            keys.Sort();
            if (keys.Count < row) throw new Exception("No row found at position " + row);
            var columns = rows[keys[row - 1]];

            if (!columns.ContainsKey(column)) throw new Exception("No column found for ID: " + column);

            string result = columns[column];
            if (result != null)
            {
                if (!string.IsNullOrEmpty(regexPattern))
                {
                    //Regex pattern defined
                    Match m = Regex.Match(result, regexPattern);
                    if (m.Success)
                    {
                        value = (m.Groups.Count > 1) ? m.Groups[1].Value : m.Captures[0].Value;
                        return;
                    }
                }
                else
                {
                    value = result;
                    return;
                }
            }

            throw new MissingFieldException(string.Format("Cannot extract value from ListView, Content={0} Column={1} RegEx={2}",content, column, regexPattern));
        }

        /// <summary>
        /// Reads a value from the UI into a variable: list items through ExtractListViewValue at
        /// the current row, other items through their Text. A null text throws only when
        /// IgnoreError is false; otherwise the variable is left unchanged and the command succeeds.
        /// </summary>
        public bool Execute(BXTestScriptGetFieldValue cmd)
        {
            try
            {
                CommandExecutionStarted(cmd);

                TXTestCommandContext ctx = new TXTestCommandContext(TxApp, cmd.FormType, cmd.ItemID, cmd.Column, cmd.Row, cmd.RowSpecified, null, CurrentRows, myVariables);

                if (ctx.Exception != null) throw ctx.Exception;

                string fieldVal = string.Empty;

                if (cmd.ValueType == VariableType.ListView)
                {
                    // An item not located yet reads as row 0, which makes the extraction fail with
                    // an index error that ends as ProgramError.
                    var row = CurrentRows.ContainsKey(ctx.QualifiedItemID) ? CurrentRows[ctx.QualifiedItemID] : 0;
                    ExtractListViewValue(ctx.Item.Name, cmd.Column, cmd.RegexPattern, row , out fieldVal);
                    SetVariable(cmd.Variable, fieldVal);
                }
                else
                {
                    fieldVal = GetValue(ctx.Item);

                    if (fieldVal != null)
                    {
                        SetVariable(cmd.Variable, fieldVal);
                    }
                    else
                    {
                        if (!cmd.IgnoreError) throw new ScriptErrorException("No value found. " + ctx);
                    }

                }

                CommandExecutionCompleted(cmd);

                return true;
            }
            catch (CheckpointFailureException fe)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, fe);
            }
            catch (Exception e)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, e);
            }
        }

        /// <summary>
        /// Inserts a field name before the first closing brace: "{cust}" with "NAME" gives
        /// "{cust.NAME}", and "cust" gives "cust.NAME". A brace in the first position falls through
        /// to the second form.
        /// </summary>
        private static string formatVariableName(string body, string part)
        {
            var pos = body.IndexOf('}');
            if (0 < pos) return string.Format("{0}.{1}{2}", body.Substring(0, pos), part, body.Substring(pos));
            return string.Format("{0}.{1}", body, part);
        }

        /// <summary>
        /// Displays by default: only an explicit Display of false skips the screenshot. The
        /// position defaults to Center when none is given.
        /// </summary>
        public bool Execute(BXTestScriptComment cmd)
        {
            try
            {
                CommandExecutionStarted(cmd);
                if (!cmd.DisplaySpecified || (cmd.DisplaySpecified && cmd.Display))
                {
                    myCommentForNextScreenshot = SubstituteVariable(cmd.Text);
                    myCommentPosition = cmd.PositionSpecified ? cmd.Position.ToString() : ScreenTextPositions.Center.ToString();
                    AutoSaveScreenshotIfEnabled();
                }
                DebugLog("Comment: " + cmd.Text + ", " + cmd.Position + ", " + cmd.Display);

                CommandExecutionCompleted(cmd);

                return true;
            }
            catch (Exception e)
            {
                return CommandExecutionExceptioned(false, cmd, e);
            }
        }

        /// <summary>
        /// Multiplies x by itself y times; a y of zero or less gives 1, and Power(10, 6) gives
        /// 1000000.
        /// </summary>
        private long Power(long x, long y)
        {
            long intres = 1;
            for (int i = 0; i < y; i++)
            {
                intres *= x;
            }

            return intres;
        }

        /// <summary>
        /// Normalises an expected value to the text the application shows for its type. Integer
        /// "42" becomes "42.000000". Decimal "3.5" is scaled by a million to 3500000 and gets a
        /// point inserted six digits from the end, giving "3.500000"; extra digits are cut off, so
        /// "1.2345678" gives "1.234567", and at least seven digits are written, so "0.05" gives
        /// "0.050000". Numbers are parsed with the current culture. Values that
        /// fail to parse are returned unchanged.
        /// </summary>
        public string GetStringFromTypedValue(VariableType type, string value)
        {
            switch (type)
            {
                case VariableType.Integer:
                    {
                        int valInt;
                        if (int.TryParse(value, out valInt))
                        {
                            return valInt.ToString(NFI) + ".000000";
                        }
                        else
                        {
                            return value;
                        }
                    }
                case VariableType.Decimal:
                    {
                        decimal valDec;
                        if (decimal.TryParse(value, out valDec))
                        {
                            if (valDec != 0)
                            {
                                valDec = valDec * Power(10, 6);
                                string digits = ((long)valDec).ToString("D7");
                                return digits.Insert(digits.Length - 6, ".");
                            }
                            else
                            {
                                return "0.000000";
                            }
                        }
                        else
                        {
                            return value;
                        }
                    }
                case VariableType.String:
                    {
                        return value;
                    }
                case VariableType.Date:
                    {
                        DateTime valDate;
                        if (DateTime.TryParse(value, out valDate))
                        {
                            // Dates go through ToString and come out in the yyyyMMdd format, or as
                            // empty text for the sentinel dates.
                            return ToString(valDate);
                        }
                        else
                        {
                            return value;
                        }
                    }
                case VariableType.Time:
                    {
                        // Times lose their colons, so "12:30" becomes "1230".
                        return value.Replace(":", "");
                    }
                case VariableType.String9:
                case VariableType.String10:
                case VariableType.String11:
                case VariableType.String12:
				case VariableType.String13:
				case VariableType.String14:
				case VariableType.String15:
				case VariableType.String16:
				case VariableType.String17:
				case VariableType.String18:
				case VariableType.String19:
				case VariableType.String20:
				case VariableType.String21:
				case VariableType.String22:
				case VariableType.String50:
				case VariableType.String100:
				case VariableType.String254:
                default:
                    return value;
            }
        }

        /// <summary>
        /// Checks a UI value, and optionally the enabled state, against the expected value. The
        /// expected value is substituted, normalised for its type and written back into the command
        /// so the log shows what was compared. A Skip of true records success without looking at
        /// the UI.
        /// </summary>
        public bool Execute(BXTestScriptCheckField cmd)
        {
            try
            {
                CommandExecutionStarted(cmd);

                cmd.Value = GetStringFromTypedValue(cmd.ValueType, SubstituteVariable(cmd.Value));

                if (cmd.SkipSpecified && cmd.Skip)
                {
                }
                else
                {
                    TXTestCommandContext ctx = new TXTestCommandContext(TxApp, cmd.FormType, cmd.ItemID, cmd.Column, cmd.Row, cmd.RowSpecified, null, CurrentRows, myVariables);

                    if (ctx.Exception != null) throw ctx.Exception;

                    string fieldVal;
                    string expectedValue = SubstituteVariable(cmd.Value);

                    if (cmd.ValueType == VariableType.ListView)
                    {
                        var row = CurrentRows.ContainsKey(ctx.QualifiedItemID) ? CurrentRows[ctx.QualifiedItemID] : 0;
                        ExtractListViewValue(ctx.Item.Name, cmd.Column, cmd.RegexPattern, row, out fieldVal);
                    }
                    else
                    {
                        fieldVal = GetValue(ctx.Item);
                    }

                    // The UI value is the left operand, reported as "found", and the expected
                    // value is the right one.
                    compare(fieldVal, expectedValue, cmd.Op);

                    // The enabled state is checked only after the value matched, so a value
                    // mismatch is the one reported when both differ.
                    if (cmd.EnabledSpecified && (ctx.Item.Enabled != cmd.Enabled))
                    {
                        throw new CheckpointFailureException("Enabled property " + ctx.Item.Enabled +
                                                             " is different from " + cmd.Enabled + " for " + ctx);
                    }

                }
                CommandExecutionCompleted(cmd);

                return true;
            }
            catch (CheckpointFailureException fe)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, fe);
            }
            catch (Exception e)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, e);
            }
        }

        /// <summary>
        /// Compares two values by the operator and throws CheckpointFailureException on mismatch.
        /// When a value contains a comma, its dots are dropped and the comma becomes the decimal
        /// point, so "1.234,50" becomes "1234.50". When both parse as invariant decimals they are
        /// compared numerically, so "10" equals "10.00"; otherwise Equal, Different and Negative
        /// compare text, and the ordering operators fail.
        /// </summary>
        private void compare(string leftValue, string rightValue, FieldValidationOperators cmdOp)
        { 
            var fDec1 = 0.0m;
            var fDec2 = 0.0m;

            int ind = leftValue.LastIndexOf(",");
            if (ind != -1)
            {
                // Applied to any value with a comma, so "1,234.50" turns into "1.23450" before
                // parsing.
                leftValue = leftValue.Replace(".", "").Replace(",", ".");
            }
            ind = rightValue.LastIndexOf(",");
            if (ind != -1)
            {
                rightValue = rightValue.Replace(".", "").Replace(",", ".");
            }

            bool b1 = Decimal.TryParse(leftValue, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out fDec1);
            bool b2 = Decimal.TryParse(rightValue, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out fDec2);

            switch (cmdOp)
            {
                case (FieldValidationOperators.Negative):
                    if (b1 && b2)
                    {
                        // Negative passes when the two numbers sum to zero, so "5" and "-5" pass;
                        // in text form, "abc" and "-abc" pass.
                        if (Math.Abs(fDec1 + fDec2) > 0.000m)
                        {
                            throw new CheckpointFailureException("Value found '" + leftValue + "' is not the negative of '" + rightValue + "'");
                        }
                    }
                    else
                    {
                        if (!(leftValue == "-" + rightValue || ("-" + leftValue) == rightValue))
                        {
                            throw new CheckpointFailureException("Value found '" + leftValue + "' is not the negative of '" + rightValue + "'");
                        }
                    }
                    break;
                case (FieldValidationOperators.Different):
                    if (b1 && b2)
                    {
                        if (Math.Abs(fDec1 - fDec2) <= 0.000m)
                        {
                            throw new CheckpointFailureException("Value found '" + leftValue + "' is same as '" + rightValue + "'");
                        }
                    }
                    else
                    {
                        if (leftValue == rightValue)
                        {
                            throw new CheckpointFailureException("Value found '" + leftValue + "' is same as '" + rightValue + "'");
                        }

                    }
                    break;
                case (FieldValidationOperators.Greater):
                    if (b1 && b2)
                    {
                        if (fDec1 - fDec2 <= 0.000m)
                        {
                            throw new CheckpointFailureException("Value found '" + leftValue + "' is not greater than '" + rightValue + "'");
                        }
                    }
                    else throw new CheckpointFailureException("Value found '" + leftValue + "' can't be compared with '" + rightValue + "'");
                    break;
                case (FieldValidationOperators.Less):
                    if (b1 && b2)
                    {
                        if (fDec2 - fDec1 <= 0.000m)
                        {
                            throw new CheckpointFailureException("Value found '" + leftValue + "' is not less than '" + rightValue + "'");
                        }
                    }
                    else throw new CheckpointFailureException("Value found '" + leftValue + "' can't be compared with '" + rightValue + "'");
                    break;
                case (FieldValidationOperators.GreaterOrEqual):
                    if (b1 && b2)
                    {
                        if (fDec1 - fDec2 < 0.000m)
                        {
                            throw new CheckpointFailureException("Value found '" + leftValue + "' is less than '" + rightValue + "'");
                        }
                    }
                    else throw new CheckpointFailureException("Value found '" + leftValue + "' can't be compared with '" + rightValue + "'");
                    break;
                case (FieldValidationOperators.LessOrEqual):
                    if (b1 && b2)
                    {
                        if (fDec2 - fDec1 < 0.000m)
                        {
                            throw new CheckpointFailureException("Value found '" + leftValue + "' is greater than '" + rightValue + "'");
                        }
                    }
                    else throw new CheckpointFailureException("Value found '" + leftValue + "' can't be compared with '" + rightValue + "'");
                    break;
                case (FieldValidationOperators.Equal):
                default:
                    if (b1 && b2)
                    {
                        if (Math.Abs(fDec1 - fDec2) > 0.000m)
                        {
                            throw new CheckpointFailureException("Value found '" + leftValue + "' is different from '" + rightValue + "'");
                        }
                    }
                    else
                    {
                        if (leftValue != rightValue)
                        {
                            throw new CheckpointFailureException("Value found '" + leftValue + "' is different from '" + rightValue + "'");
                        }
                    }
                    break;
            }
        }

        public string GetValue(TxUIItem item)
        {
            return item.Text;
        }

        /// <summary>
        /// Turns NOW expressions into dates in yyyyMMdd form and returns anything else unchanged,
        /// with null becoming empty text. Both "{NOW+3}" and "NOW - 2" are accepted,
        /// case-insensitively. A NOWEEKEND prefix is removed and sets noWeekend, which turns off
        /// the weekend shift done in GetDateWithExtraDays.
        /// </summary>
        protected String EvaluateValueExpression(String val)
        {
            try
            {
                if (val == null) val = "";

                int days = 0;
                bool noWeekend = false;
                if (val.StartsWith("NOWEEKEND"))
                {
                    val = val.Replace("NOWEEKEND", "");
                    noWeekend = true;
                }
                if (Regex.IsMatch(val, @"\A\{NOW[ ]*(?:[+-][ ]*[0-9]+)?\}\Z", RegexOptions.IgnoreCase))
                {
                    // For "{NOW+3}", dropping the first four characters leaves "+3}" and removing
                    // the last one leaves "+3".
                    string valSub = val.Substring(4).Trim();
                    valSub = valSub.Remove(valSub.Length - 1);

                    GetDateWithExtraDays(ref val, ref days, valSub, noWeekend);
                }
                else if (Regex.IsMatch(val, @"\ANOW[ ]*(?:[+-][ ]*[0-9]+)?\Z", RegexOptions.IgnoreCase))
                {
                    string valSub = val.Substring(3).Trim();

                    GetDateWithExtraDays(ref val, ref days, valSub, noWeekend);
                }
            }
            catch (ArgumentException ex)
            {
                // Only ArgumentException is mapped, and it becomes a checkpoint failure.
                throw new CheckpointFailureException("The ValueExpression has an incorrect format. Exception message is: " + ex.ToString());
            }

            return val;
        }

        /// <summary>
        /// Adds the signed day count to the current time. When noWeekend is false, a Saturday moves
        /// forward two days and a Sunday one, so both land on Monday. An empty or unparsable
        /// offset, including one too large for int, leaves days at 0 and gives today.
        /// </summary>
        protected static void GetDateWithExtraDays(ref string val, ref int days, string valSub, bool noWeekend)
        {
            if (valSub.StartsWith("+") && int.TryParse(valSub.Substring(1).Trim(), out days))
            {
            }
            else if (valSub.StartsWith("-") && int.TryParse(valSub.Substring(1).Trim(), out days))
            {
                days = -days;
            }

            DateTime d = DateTime.Now.AddDays(days);

            if (!noWeekend)
            {
                switch (d.DayOfWeek)
                {
                    case DayOfWeek.Saturday:
                        d = d.AddDays(2);
                        break;
                    case DayOfWeek.Sunday:
                        d = d.AddDays(1);
                        break;
                }
            }
            val = d.ToString(STR_DSDateFormat);
        }

        /// <summary>
        /// Writes a value into a UI item. The value is substituted and NOW-evaluated first, and a
        /// screenshot labelled with it is taken before the write. A null value only records a
        /// warning flag and text, and the Status still ends as "OK" through
        /// CommandExecutionCompleted.
        /// </summary>
        public bool Execute(BXTestScriptSetField cmd)
        {
            try
            {
                CommandExecutionStarted(cmd);

                TXTestCommandContext ctx = new TXTestCommandContext(TxApp, cmd.FormType, cmd.ItemID, cmd.Column, cmd.Row, cmd.RowSpecified, cmd.WhereColumn, CurrentRows, myVariables);

                if (ctx.Exception != null) throw ctx.Exception;

                if (cmd.Value != null)
                {
                    cmd.Value = SubstituteVariable(cmd.Value);
                    cmd.Value = EvaluateValueExpression(cmd.Value);

                    if (!IsEmpty(cmd.CondValue))
                    {
                        cmd.CondValue = EvaluateValueExpression(cmd.CondValue);
                    }

                    myCommentForNextScreenshot = "*SETFIELD*" + cmd.Value;
                    AutoSaveScreenshotIfEnabled();

                    // The item must exist before writing; a missing one is a script error that
                    // IgnoreError can downgrade.
                    if (ctx.Item == null) throw new ScriptErrorException("No ItemCode selected in SetValue command");
                    SetValue(ctx.ItemID, ctx.Item.Type, cmd.Value);
                }
                else
                {
                    AutoSaveScreenshotIfEnabled();
                    cmd.ExecutionStatus.Warning = true;
                    cmd.ExecutionStatus.WarningSpecified = true;
                    cmd.ExecutionStatus.Text = "Value not specified";
                }

                CommandExecutionCompleted(cmd);
                
                return true;
            }
            catch (CheckpointFailureException fe)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, fe);
            }
            catch (Exception e)
            {
                // An exception whose message is exactly this text becomes a script error passed
                // with ignoreError true, so the command ends as a Warning and the script goes on.
                if (e.Message == "Exception from HRESULT: 0xFFFFF429")
                {
                    var e2 = new ScriptErrorException(e.Message);
                    return CommandExecutionExceptioned(true, cmd, e2);
                }

                DebugLog(e.Data.ToString());
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, e);
            }
        }

        /// <summary>
        /// Writes by automation ID according to the item type: text boxes (multiline or
        /// single-line) get the text, check boxes accept only "Y" or "N", and panels whose ID
        /// starts with "cb" are clicked only when "Y" or "N" differs from their current text. Every
        /// failure is rethrown as ScriptErrorException, so IgnoreError can downgrade it to a
        /// warning.
        /// </summary>
        protected void SetValue(object itemId, WhiteUITypes itemType, string value)
        {
            try
            {
                var searchById = SearchCriteria.ByAutomationId((string) itemId);

                switch (itemType)
                {
                    case (WhiteUITypes.it_TextBox):

                        var txtbox = TxApp.Window.Get(searchById);
                        if (txtbox is MultilineTextBox)
                        {
                            var textbox = TxApp.Window.Get<MultilineTextBox>(searchById);
                            textbox.Text = value;
                        }
                        else
                        {
                            var textbox = TxApp.Window.Get<White.Core.UIItems.TextBox>(searchById);
                            textbox.Text = value;
                        }
                        break;

                    case (WhiteUITypes.it_CheckBox):
                        var check = TxApp.Window.Get<White.Core.UIItems.CheckBox>(searchById);
                        if (value == "N" || value == "Y")
                        {
                            check.Checked = (value == "Y");
                        }
                        else throw new ScriptErrorException("A checkbox value can only be Y or N");
                        break;

                    case (WhiteUITypes.it_Panel):
                        if (((string) itemId).StartsWith("cb"))
                        {
                            var panel = TxApp.Window.Get<White.Core.UIItems.Panel>(searchById);
                            // The panel acts as a toggle: a click is expected to flip its text
                            // between "Y" and "N", so it is clicked only when a change is needed.
                            if ((value == "N" || value == "Y") && value != panel.Text) panel.Click();
                        }
                        else throw new WhiteException(string.Format("Item type ({0}) is not recognized yet.", itemType));
                        break;

                    default: throw new WhiteException(string.Format("Item type ({0}) is not recognized yet.", itemType));
                }
            }
            catch (Exception e)
            {
                throw new ScriptErrorException("Cannot set value " + SubstituteVariable(value) + "(" + value + ") because " + e.Message);
            }
        }

        /// <summary>
        /// Waits a fixed 11 seconds in total around an inner Comment command built from this
        /// command's text and position. The inner comment is recorded in the executed list as a
        /// command of its own.
        /// </summary>
        public bool Execute(BXTestScriptReportScreenshot cmd)
        {
            try
            {
                CommandExecutionStarted(cmd); 

                System.Threading.Thread.Sleep(5000);

                //now the screen capture should be ready, we'll send a comment, that allows the comment image properties be filled in.
                System.Threading.Thread.Sleep(1000);

                var c = new BXTestScriptComment {Text = cmd.Text, Position = cmd.Position, PositionSpecified = cmd.PositionSpecified};
                Execute(c);

                System.Threading.Thread.Sleep(5000);

                CommandExecutionCompleted(cmd);

                return true;
            }
            catch (Exception e)
            {
                return CommandExecutionExceptioned(false, cmd, e);
            }
        }

        /// <summary>
        /// Checks form visibility against the command. An existing window must match the Visible
        /// flag. A missing window fails only when the form was expected to be visible, so expecting
        /// it hidden passes.
        /// </summary>
        public bool Execute(BXTestScriptCheckForm cmd)
        {
            try
            {
                CommandExecutionStarted(cmd);

                TXTestCommandContext ctx = new TXTestCommandContext(TxApp, cmd.FormType, myVariables, true);

                if (ctx.Exception != null) throw ctx.Exception;

                //Exceptions thrown by ctx and the code above are handled as BXCommand errors.
                if (ctx.App.Window != null)
                {
                    if (cmd.VisibleSpecified && ctx.App.Window.Visible != cmd.Visible)
                    {
                        throw new CheckpointFailureException(string.Format("Visibility of Form {0} is \"{1}\" however it should be \"{2}\"", cmd.FormType, ctx.App.Window.Visible, cmd.Visible));
                    }
                }
                else
                {
                    if (cmd.VisibleSpecified && cmd.Visible)
                    {
                        throw new CheckpointFailureException(string.Format("Visibility of Form {0} should be \"{1}\" but form doesn't exist", cmd.FormType, cmd.Visible));
                    }
                }

                CommandExecutionCompleted(cmd);

                return true;
            }
            catch (Exception e)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, e);
            }
        }

        /// <summary>
        /// Records only a start and a completion; no event is waited for.
        /// </summary>
        public bool Execute(BXTestScriptWaitEvent cmd)
        {
            try
            {
                CommandExecutionStarted(cmd);

                CommandExecutionCompleted(cmd);

                return true;
            }
            catch (Exception e)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, e);
            }
        }

        public static bool IsEmpty(String v)
        {
           return string.IsNullOrEmpty(v);
        }

        /// <summary>
        /// Resolves a script path into the files to run and a log location. A directory yields all
        /// its *.xml files sorted with the current culture's string order. A file yields itself,
        /// logged to the given log file when top-level and with an extension, otherwise next to the
        /// script. A path that is neither returns false with both outputs null.
        /// </summary>
        protected static bool ProcessPath(string inPath, string logPath, TXTestScriptExecutor caller, BxTestExecutorParameters testParams, out string specLogPath, out string[] xmlList)
        {
            
            specLogPath = null; xmlList = null;

            if (Directory.Exists(inPath))
            {
                xmlList = Directory.GetFiles(inPath, "*.xml");
                Array.Sort(xmlList);

                if (caller == null && logPath != null)
                        specLogPath = Path.GetFullPath(logPath) + Path.DirectorySeparatorChar;
                else 
                    specLogPath = Path.Combine(Path.GetFullPath(inPath), "log") + Path.DirectorySeparatorChar;
            }
            else 
            if (File.Exists(inPath))
            {
                if (caller == null && Path.HasExtension(logPath))
                {
                    specLogPath = Path.GetFullPath(logPath);
                }
                else
                    specLogPath = Path.GetDirectoryName(inPath);
                
                xmlList = new[] { inPath };
            }
            else 
            {
                return false;
            }
            if (xmlList == null) throw new Exception("xmlList is  null when called with inPath=" + inPath + ", logPath=" + logPath);
            return true;                
        }

        /// <summary>
        /// Backs up the database named by the application object to the file given by the backup
        /// option. For an after-script backup, the options become "WITH DIFFERENTIAL ,
        /// NAME='Login.xml &lt;yyyyMMddHHmm&gt;' "; a full backup gives "WITH NAME='
        /// &lt;yyyyMMddHHmm&gt;' , INIT ". Without INIT, SQL Server adds the backup set to the
        /// existing file instead of overwriting it.
        /// </summary>
        public static void BackupDatabase(BxTestExecutorParameters testParams, string xmlFile, bool overwrite, bool differential)
        {
            var server = myTestApplication.ServerName;
            var db = myTestApplication.DatabaseName;
            var appBackupPath = testParams.BackupPath;
            var name = Path.GetFileName(xmlFile) + " " + DateTime.Now.ToString("yyyyMMddHHmm");
            string options = "";

            if (differential) options = "DIFFERENTIAL ";

            // The timestamp means the name is never empty, even for a null script name. Single
            // quotes are doubled so the name stays one T-SQL string literal.
            if (!IsEmpty(name)) options += (!IsEmpty(options) ? ", " : "") + "NAME='" + name.Replace("'", "''") + "' ";

            if (overwrite) options += (!IsEmpty(options) ? ", " : "") + "INIT ";

            if (!IsEmpty(options))
                options = "WITH " + options;

            // Closing brackets in the database name and quotes in the path are doubled for the
            // bracket identifier and the string literal.
            var backupCmd = string.Format("BACKUP DATABASE [{0}] TO disk = '{1}' {2} ", db?.Replace("]", "]]"), appBackupPath?.Replace("'", "''"), options);
            
            if (!IsEmpty(testParams.SQLConnectionString))
            {
                //Backup by connection
                var builder = new SqlConnectionStringBuilder();
                // The connection option is split on "###": "Y" selects integrated security, and
                // any other first part expects "N###<user>###<password>"; a missing part makes the
                // indexing throw.
                var param = testParams.SQLConnectionString.Split(new []{"###"}, StringSplitOptions.None);
                builder.DataSource = server;
                builder.InitialCatalog = db;
                builder.IntegratedSecurity = param[0].ToUpper() == "Y";
                if (!builder.IntegratedSecurity)
                {
                    builder.UserID = param[1];
                    builder.Password = param[2];
                }
                try
                {
                    using (var conn = new SqlConnection(builder.ConnectionString))
                    {
                        using (var cmd = new SqlCommand(backupCmd, conn))
                        {
                            conn.Open();
                            // The backup statement is executed through a reader that is opened and
                            // closed without reading any rows.
                            using (var dr = cmd.ExecuteReader())
                            {
                            }
                            conn.Close();
                        }
                    }
                }
                catch (Exception e)
                {
                    throw new Exception("BackupDatabase exception, cmd: " + backupCmd + " message: " + e.ToString());
                }
            }
            else
            {
                //Backup by server
                var cmd = string.Format("-S \"{0}\" -E -Q\"{1}\" ", server, backupCmd);

                try
                {
                    ExecuteCommand("OSQL.EXE", cmd, true);
                }
                catch (Exception e)
                {
                    throw new Exception("BackupDatabase exception, cmd: OSQL.EXE " + cmd + ", message: " + e.ToString());
                }
            }
        }

        /// <summary>
        /// Waits up to 1200 seconds (20 minutes). If the process is still running, reading ExitCode
        /// throws InvalidOperationException.
        /// </summary>
        protected static bool ExecuteCommand(string exe, string args, bool waitForExit)
        {
            string workingDirectory = null;
            var process = RunCommand(exe, args, waitForExit, 1200, workingDirectory);

            return (process.ExitCode == 0);
        }

        protected static Process RunCommand(string exeName, string commandLine, bool waitForExit, int timeoutSeconds, string workingDirectory)
        {
            var prog = new Process();
            SetProcessStartInfo(exeName, commandLine, workingDirectory, prog);

            Debug.WriteLine("Starting " + prog.StartInfo.FileName + " with parameters: " + prog.StartInfo.Arguments);

            prog.Start();
            // Output is read asynchronously with no handler attached, so the child's redirected
            // output is drained and discarded.
            prog.BeginOutputReadLine();

            if (waitForExit)
            {
                prog.WaitForExit(1000 * timeoutSeconds);
            }

            return prog;
        }

        private static void SetProcessStartInfo(string exeName, string commandLine, string workingDirectory, Process prog)
        {
            prog.StartInfo.UseShellExecute = false;
            prog.StartInfo.CreateNoWindow = true;

            prog.StartInfo.FileName = exeName;
            prog.StartInfo.Arguments = commandLine;

            prog.StartInfo.RedirectStandardOutput = true;

            // A bare executable name has an empty directory part, so the process then starts in
            // the current directory.
            prog.StartInfo.WorkingDirectory = IsEmpty(workingDirectory) ? Path.GetDirectoryName(exeName) : workingDirectory;
        }

        
        /// <summary>
        /// Formats values the way the application stores them: int.MinValue and the sentinel dates
        /// become empty text, doubles and decimals get six decimals with a dot (2.5 gives
        /// "2.500000"), dates use yyyyMMdd and booleans become "Y" or "N".
        /// </summary>
        public static string ToString(object val)
        {
            if (val == null) return "";
            if (val is String) return (String)val;

            if (val is int) return IntToString((int)val);
            if (val is Double) return DoubleToString((double)val);
            if (val is decimal) return DecimalToString((decimal)val);
            if (val is DateTime) return DateToString((DateTime)val);
            if (val is Boolean) return BoolToString((bool)val);

            return val.ToString();
        }

        public static string IntToString(int newValue)
        {
            return newValue == int.MinValue ? "" : newValue.ToString("D");
        }

        public static string DoubleToString(Double newValue)
        {
            return DoubleToString(newValue, NFI);
        }

        public static string DoubleToString(Double newValue, NumberFormatInfo nfi)
        {
            if (nfi == null) nfi = NFI;
            return newValue.ToString("F", nfi);
        }

        public static string DecimalToString(decimal newValue)
        {
            return DecimalToString(newValue, NFI);
        }

        public static string DecimalToString(decimal newValue, NumberFormatInfo nfi)
        {
            if (nfi == null) nfi = NFI;
            return newValue.ToString("F", nfi);
        }

        public static string DateToString(DateTime newValue)
        {
            return DateToString(newValue, STR_DSDateFormat);
        }

        public static string DateToString(DateTime newValue, string format)
        {
            if (format == null) format = STR_DSDateFormat;
            return (newValue == new DateTime(1899, 12, 30) || newValue == DateTime.MinValue) ? "" : newValue.ToString(format);
        }

        public static string BoolToString(bool newValue)
        {
            return newValue ? "Y" : "N";
        }

        protected static NumberFormatInfo _NFI;

        /// <summary>
        /// Created on first use with a dot separator and six decimal digits, so "F" formatting does
        /// not depend on the machine's culture.
        /// </summary>
        public static NumberFormatInfo NFI
        {
            get
            {
                if (_NFI == null)
                {
                    _NFI = new NumberFormatInfo();
                    _NFI.NumberDecimalSeparator = ".";
                    _NFI.NumberDecimalDigits = 6;
                }
                return _NFI;
            }
        }

        /// <summary>
        /// Sets the same abort flag as RequestAbort; RunScript stops before the next command and
        /// marks the script as failed.
        /// </summary>
        public static void StopRun()
        {
            theAbortRequested = true;
        }
        
        public void StopThread()
        {
            theAbortRequested = true;
        }

        /// <summary>
        /// Forwards a single-step request to the GUI, which releases the pause RunScript waits in.
        /// </summary>
        public void StepThread()
        {
            TesterGUI.Step();
        }

        private static void PrintUsageText()
        {
            MessageBox.Show("Usage: BXTestScriptExecutor4SBO <script>.xml <results>.xml [options]\n" +
                            "BXTestScriptExecutor4SBO <scriptDirectory> <resultsDirectory> [options]\n" +
                            "BXTestScriptExecutor4SBO <script>.xml [options]\n" +
                            "BXTestScriptExecutor4SBO <scriptDirectory> [options]\n" +
                            "Options:\n" +
                            "/r supress dialogs\n" +
                            "/m250 /m500 /m1000 /m2000 movie speed\n" +
                            "/ns disable screen captures\n" +
                            "/ats always take screenshots\n" +
                            "/movie - create movie (alias for /ats\n" +
                            "/voice - add voice to movie with TTS\n" +
                            "/voice:<VOICESUBSTRING> - add voice, select the voice contanining SUBSTRING\n" +
                            "/im use interactive menu opening algorithm", "BXTestScriptExecutor4SBO.exe");
        }

        private static void DumpPrintCommandLineArgs(IEnumerable<String> args)
        {
            
            foreach (var arg in args)
            {
                Debug.WriteLine("Arg=" + arg);
            }
        }

        /// <summary>
        /// Each argument is lower-cased for matching, so path options are stored in lower case. The
        /// connection string, schema and arguments are cut from the original text and keep their
        /// case. Flags in the first chain are exact matches. The second chain matches options
        /// anywhere in the argument, so one argument can set a flag and an option.
        /// </summary>
        private static void ProcessCommandLineArgs(string[] args, BxTestExecutorParameters testParams)
        {
            foreach (string arg in args)
            {
                string argString = arg.ToLower();

                if (argString == "/r")
                {
                    testParams.RemoteRun = true;
                }
                else if (argString == "/conslog")
                {
                    testParams.DebugToConsole = true;
                }
                else if (argString == "/ns")
                {
                    testParams.ScreenCaptureEnabled = false;
                }
                else if (argString == "/m250")
                {
                    // Speed options add up, so "/m250 /m500" gives 750.
                    testParams.MovieSpeed += 250;
                }
                else if (argString == "/m500")
                {
                    testParams.MovieSpeed += 500;
                }
                else if (argString == "/m1000")
                {
                    testParams.MovieSpeed += 1000;
                }
                else if (argString == "/m2000")
                {
                    testParams.MovieSpeed += 2000;
                }
                else if (argString == "/movie" || argString == "/ats")
                {
                    // Movie mode and /ats turn on both automatic screenshots and interactive
                    // menus.
                    testParams.AlwaysTakeScreenShots = true;
                    testParams.UseInteractiveMenus = true;
                }
                else if (argString == "/im")
                {
                    testParams.UseInteractiveMenus = true;
                }
                else if (argString == "/libfn1")
                {
                    testParams.LibraryFN1 = true;
                }


                if (argString.Contains("/fullbackup:"))
                {
                    var fullPath = Path.GetFullPath(argString.Replace("/fullbackup:", ""));
                    var dirPath = Path.GetDirectoryName(fullPath);
                    // Backup, script and executable paths are accepted only when their parent
                    // directory exists; otherwise a message is printed and the option is ignored.
                    // Both backup options write the same BackupPath, so the last one given wins.
                    if (dirPath != null && Directory.Exists(dirPath))
                    {
                        testParams.BackupPath = argString.Replace("/fullbackup:", "");
                        testParams.FullBackup = true;
                    }
                    else
                    {
                        Console.WriteLine(dirPath + " doesn't exist.");
                    }
                }
                else
                if (argString.Contains("/autobackup:"))
                {
                    var fullPath = Path.GetFullPath(argString.Replace("/autobackup:", ""));
                    var dirPath = Path.GetDirectoryName(fullPath);
                    if (dirPath != null && Directory.Exists(dirPath))
                    {
                        testParams.BackupPath = argString.Replace("/autobackup:", "");
                        testParams.AutoBackup = true;
                    }
                    else
                    {
                        Console.WriteLine(dirPath + " doesn't exist.");
                    }
                }
                else if (argString.Contains("/file:"))
                {
                    var fullPath = Path.GetFullPath(arg.Substring("/file:".Length));
                    var dirPath = Path.GetDirectoryName(fullPath);
                    if (!string.IsNullOrEmpty(dirPath) && Directory.Exists(dirPath))
                    {
                        testParams.ScriptFile = arg.Substring("/file:".Length);
                    }
                    else
                    {
                        Console.WriteLine(dirPath + " doesn't exist.");
                    }
                }
                else if (argString.StartsWith("/connectionstring:"))
                {
                    testParams.SQLConnectionString = arg.Substring("/connectionstring:".Length);
                }
                else if (argString.StartsWith("/hanaschema:"))
                {
                    //arg = /HANASchema:<schema>
                    testParams.HANASchema = arg.Substring("/hanaschema:".Length);
                }
                else if (argString.StartsWith("/voice"))
                {
                    testParams.VoiceInMovie = true;
                    // The voice name is whatever follows "/voice:", already lower-cased.
                    if (argString.StartsWith("/voice:")) testParams.VoiceSelected = argString.Substring("/voice".Length + 1);
                }
                else if (argString.Contains("/executable:"))
                {
                    var fullPath = Path.GetFullPath(arg.Substring("/executable:".Length));
                    var dirPath = Path.GetDirectoryName(fullPath);
                    if (!string.IsNullOrEmpty(dirPath) && Directory.Exists(dirPath))
                    {
                        testParams.Executable = arg.Substring("/executable:".Length);
                    }
                    else
                    {
                        Console.WriteLine(dirPath + " doesn't exist.");
                    }
                }
                else if (argString.Contains("/arguments:"))
                {
                    testParams.Arguments = arg.Substring("/arguments:".Length);
                }
            }
        }

        /// <summary>
        /// Releases nothing, so the using block in Execute(BXTestScriptCall) only limits the scope
        /// of the new executor.
        /// </summary>
        public void Dispose()
        {
        }
    };
}
