using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Threading;
using BxTestLibrary;
using System.Runtime.InteropServices;
using DynamicExpresso;
using System.Globalization;
using BxLibCore;
using SAPbouiCOM;
using BxWinLib;
using System.Diagnostics;
using System.Data.SqlClient;
using BXMobileTester;
using Form = SAPbouiCOM.Form;
using ComboBox = SAPbouiCOM.ComboBox;
using MenuItem = SAPbouiCOM.MenuItem;
using Application = System.Windows.Forms.Application;

namespace TXTesterLibrary
{
    public partial class TXTestScriptExecutor : IDisposable
    {
        /// <summary>
        /// Process exit status for a run: Start resets it to 0, an invalid script path sets 99, and
        /// RunScriptEnd sets 5 whenever a script ends in failure or stop. Because it is static, one
        /// failed script leaves 5 in place for the rest of the process.
        /// </summary>
        public static int ExitCode = 0;
        /// <summary>
        /// Last row used per matrix or grid, written by ClickMatrixCell under "FormType.ItemID" and
        /// by LocateRow and SetGridCell under the context's qualified item ID. It is static, so
        /// rows found in one script stay visible to later and called scripts, and item commands
        /// pass it into each command context they build.
        /// </summary>
        public static Dictionary<string, int> CurrentRows = new Dictionary<string, int>();
        private static readonly EventWaitHandle wh = new AutoResetEvent(true);

        /// <summary>
        /// Set by RequestAbort, StopRun or StopThread from any thread and read before each command
        /// in RunScript. RunScript clears it when a script starts, so only a request made while a
        /// script is running ends that script.
        /// </summary>
        protected static bool theAbortRequested = false;
        /// <summary>
        /// Steps of the polling loop in Module_InstallBXAddOn; the two uninstall states are used
        /// only when the UNINSTALL parameter is present, otherwise the loop starts at
        /// WaitingForInstall.
        /// </summary>
        protected enum InstallAddOnState { None, WaitingForUnInstall, WaitingForUnInstallToFinish, WaitingForInstall, WaitingForInstallToFinish }
        /// <summary>
        /// Count of commands per script command type, raised in ChooseCommandType for every command
        /// including skipped ones, shared by all executors in the process until
        /// WriteCommandCountersToLogAndReinitialize writes and resets it.
        /// </summary>
        private static BxDictionary<Type, int> theCommandCounters = new BxDictionary<Type, int>();
        /// <summary>
        /// Name of the variables file, kept in the directory of the current script, or of the log
        /// when no script path is known; see LoadVariablesFromFile and SaveVariablesToFile.
        /// </summary>
        private const string VARIA_FILE = "test.variables";

        /// <summary>
        /// Variable that holds the first column of a SetVariable query, or a no-data marker, so
        /// that the command's Expression can refer to it.
        /// </summary>
        private const string QUERY_VARIABLE = "{Query}";
        /// <summary>
        /// Variable that holds the written or expected value while SetField, SetVariable or an
        /// Expression-operator check evaluates its expression.
        /// </summary>
        private const string VALUE_VARIABLE = "{Value}";
        /// <summary>
        /// Variable that holds the value read from a field while GetFieldValue or a check command
        /// evaluates its Expression.
        /// </summary>
        private const string FIELD_VARIABLE = "{Field}";
        /// <summary>
        /// Markers stored by SetVariable when a query returns no columns or, with DetectNotFound,
        /// no rows; SubstituteVariable replaces any variable holding one of them with an empty
        /// string instead of the marker text.
        /// </summary>
        private const string NO_DATA = "<<NO DATA>>";
        private const string NO_RECORD = "<<NO RECORD>>";

        /// <summary>
        /// Path of the XML execution log; RunScript sets it from the log argument or the script
        /// name, or copies it from the calling executor so nested scripts write into one log.
        /// </summary>
        public string XmlLogPath;
        public IBxTesterGUI TesterGUI;

        /// <summary>
        /// Separator between name and value on each line of the variables file; only its first
        /// occurrence splits a line, so values may contain it.
        /// </summary>
        private const char SEPARATOR_CHAR = '=';
        /// <summary>
        /// Movie input list written in the working directory while AlwaysTakeScreenShots is on, one
        /// tab-separated line per frame, handed to the movie generator by RunScriptEnd when a
        /// script succeeds.
        /// </summary>
        protected const string FLASHINPUTFILENAME = "flashInput.txt";
        protected const string FLASHGENERATORFILENAME = "TxFlashMovieGenerator.exe";
        /// <summary>
        /// First line of the movie input file, followed by "v" and the start time in universal
        /// sortable format.
        /// </summary>
        protected const string FLASHINPUTHEADERTAG = "*FLASHMOVIEINPUT*\t";
        /// <summary>
        /// Form type and message item UID of the error form; CommandExecutionCompleted fails a
        /// command when a load of this form type was collected, using the text of this item as the
        /// failure message.
        /// </summary>
        protected const string ERROR_FORM_TYPE_CODE = "BXPERROR";
        protected const string UID_ERRORMESSAGE = "BXERMSG";

        /// <summary>
        /// Win32 cursor and mouse calls used only by the WindowsClick path of ClickField to click
        /// at screen coordinates rather than through the UI API.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool SetCursorPos(int X, int Y);
        [DllImport("user32.dll")]
        private static extern void mouse_event(uint dwFlags, uint dx, uint dy, uint dwData, int dwExtraInfo);
        /// <summary>
        /// Flag values for mouse_event; the WindowsClick path sends LEFTDOWN and then LEFTUP at the
        /// current cursor position, which SetCursorPos set just before.
        /// </summary>
        [Flags]
        public enum MouseEventFlags
        {
            LEFTDOWN = 0x00000002,
            LEFTUP = 0x00000004,
            MIDDLEDOWN = 0x00000020,
            MIDDLEUP = 0x00000040,
            MOVE = 0x00000001,
            ABSOLUTE = 0x00008000,
            RIGHTDOWN = 0x00000008,
            RIGHTUP = 0x00000010
        }
        /// <summary>
        /// ShowWindow command values passed to BxWinUtil.Win_ShowWindow; SW_NONE is not a Win32
        /// value and tells Start to leave the main window as it is.
        /// </summary>
        public const int SW_MINIMIZE = 6;
        public const int SW_MAXIMIZE = 3;
        public const int SW_RESTORE = 9;
        public const int SW_HIDE = 0;
        public const int SW_SHOW = 5;
        public const int SW_NONE = -999;

        public int MovieSpeed;

        /// <summary>
        /// Translation sheet loaded by the constructor; LanguageTransform turns script text into
        /// the client's language before it is compared, selected or typed, and Dispose saves the
        /// sheet.
        /// </summary>
        private readonly BxLanguageDictionary myLanguageDictionary;
        /// <summary>
        /// Log document of the current top-level script; a nested executor takes over the caller's
        /// instance, so called commands end up in the same log.
        /// </summary>
        protected BXTestScript myExecutionLog = new BXTestScript();
        /// <summary>
        /// Commands in the order they started, filled by CommandExecutionStarted and copied into
        /// the log's Items when a top-level script ends; shared with nested executors like the log
        /// and cleared after the log is written.
        /// </summary>
        protected List<IBXTestScriptCommand> myExecutedCommands = new List<IBXTestScriptCommand>();
        /// <summary>
        /// Pointer positions for the movie, moved by ClickField and SetField and written with each
        /// frame line; AutoSaveScreenshotIfEnabled moves the previous point up to the current one
        /// after each frame.
        /// </summary>
        protected Point myPrevCoord = new Point();
        protected Point myCurrCoord = new Point();

        protected int startIndex;
        /// <summary>
        /// Status and text of the command that stopped the script, printed to the console by
        /// RunScriptEnd.
        /// </summary>
        protected string myLastErrorMessage;


        protected const string UDFFORMMENUID = "6913";
        /// <summary>
        /// Screen offsets and matrix row metrics used by CalculateCurrentCoord, the WindowsClick
        /// path and the Center strategy to turn form and item positions into screen points; see
        /// those methods for worked numbers.
        /// </summary>
        protected const int COORDCORRECTIONY = 115;
        protected const int COORDCORRECTIONX = 40;
        protected const int MATRIXROWHEIGHT = 16;
        protected const int MATRIXROWOFS = 8;

        /// <summary>
        /// Form type of the last command that named one; static, so commands without a FormType
        /// inherit it within this script, in later scripts and in called scripts (see
        /// ChooseCommandType).
        /// </summary>
        protected static string theFormType = null;
        /// <summary>
        /// The two most recent distinct forms touched by commands, kept by
        /// SetFormsForAutoFormPosition and used by the Cascade strategy of SetFormPosition.
        /// </summary>
        protected SAPbouiCOM.Form myFormNew = null;
        protected SAPbouiCOM.Form myFormOld = null;
        protected BxTestExecutorParameters myTestParams;
        /// <summary>
        /// Caption and position for the next movie frame; Comment, SendText, SetField and
        /// ActivateMenu set the caption, only Comment sets the position, and
        /// AutoSaveScreenshotIfEnabled writes and then clears both.
        /// </summary>
        protected string myCommentForNextScreenshot = null;
        protected string myCommentPosition = "";
        /// <summary>
        /// Application connection shared by every executor in the process; each constructor
        /// overwrites it, and Start creates one when none was passed.
        /// </summary>
        protected static TXTestApplication myTestApplication;
        /// <summary>
        /// Main window of this process, read when the type is first used; Start and the /movie
        /// option show or minimize it.
        /// </summary>
        public static IntPtr mainWindowHandle = Process.GetCurrentProcess().MainWindowHandle;
        protected string myFile;

        /// <summary>
        /// Database name recorded by a /libfn1 run, which then ends without running scripts.
        /// </summary>
        public static string LibFNResult_DatabaseName = null;

        /// <summary>
        /// Movie input writer, static so it spans called scripts; RunTestFile creates it per file,
        /// and RunScriptEnd and Start close it.
        /// </summary>
        protected static StreamWriter myFlashStreamWriter;
        protected static string myBackupPath;

        /// <summary>
        /// Both are set by SetMobileEnvironment; ExecuteMobile sends commands to a device only when
        /// both are present.
        /// </summary>
        protected MobileApplicationDistributor myMobileApplicationDistributor = null;
        protected MobileApplicationContext myApplicationContext = null;


        public int StartLineIndex
        {
            get
            {
                return startIndex;
            }
            set
            {
                startIndex = value;
            }
        }
        public BxLanguageDictionary LanguageDictionary
        {
            get
            {
                return myLanguageDictionary;
            }
        }

        /// <summary>
        /// False after the /ns option; screenshot commands then succeed without capturing.
        /// </summary>
        public bool ScreenCaptureEnabled
        {
            get
            {
                return myTestParams.ScreenCaptureEnabled;
            }
        }
        public TXTestApplication App
        {
            get
            {
                return myTestApplication;
            }
        }

        /// <summary>
        /// Debug mode counts only while a GUI is attached; Start also turns it off for remote runs.
        /// </summary>
        protected bool DebugMode
        {
            get
            {
                return TesterGUI != null && myTestParams.DebugMode;
            }
        }

        /// <summary>
        /// Set by the /r option; remote runs skip user confirmation commands.
        /// </summary>
        protected bool RemoteRun
        {
            get
            {
                return myTestParams.RemoteRun;
            }
        }

        /// <summary>
        /// Script variables keyed by their braced name such as "{Total}", never with a leading '$';
        /// each executor has its own dictionary, filled from the variables file and by commands.
        /// </summary>
        protected Dictionary<string, string> myVariables = new Dictionary<string, string>();
        /// <summary>
        /// Caption that overrides myCommentForNextScreenshot while interactive menu activation
        /// takes its own frames.
        /// </summary>
        protected string myForcedComment = null;

        /// <summary>
        /// When false, Dispose leaves the shared application open; Call sets it on nested executors
        /// so the caller's application outlives them.
        /// </summary>
        public bool DisposeTestApplication = true;

        /// <summary>
        /// Writes one line per command type to CommandCounters.txt in the working directory, with
        /// the type name padded to 50 characters and the count right-aligned in 10, then starts
        /// counting from zero.
        /// </summary>
        public static void WriteCommandCountersToLogAndReinitialize()
        {
            using (StreamWriter sw = new StreamWriter("CommandCounters.txt", false, Encoding.Default))
            {
                foreach (KeyValuePair<Type, int> counter in theCommandCounters)
                {
                    sw.WriteLine(counter.Key.ToString().PadRight(50) + " " + counter.Value.ToString().PadLeft(10));
                }
                sw.Flush();
                sw.Close();
            }
            theCommandCounters = new BxDictionary<Type, int>();
        }

        /// <summary>
        /// Binds the shared application, assigns a dummy GUI and loads the language sheet; Start
        /// later replaces the parameters with those read from the command line.
        /// </summary>
        public TXTestScriptExecutor(TXTestApplication app, BxTestExecutorParameters testParams, string testScriptDir)
        {
            myTestApplication = app;
            // TesterGUI is an instance field and still null at this point, so every new executor
            // starts with a dummy GUI until its owner assigns a real one.
            if (TesterGUI == null) TesterGUI = new DummyTesterGUI();

            myLanguageDictionary = new BxLanguageDictionary();

            // try to load the language sheet from the test script directory.. should be in the same place as the Lanugage.txt file
            string aTryToLoadFilename;
            // For a client language code L the sheet is L.txt, looked for first in the script
            // directory and otherwise in the working directory; a nested executor passes an empty
            // directory and so uses the working directory.
            aTryToLoadFilename = System.IO.Path.Combine(testScriptDir, App.Language + ".txt");
            if (!System.IO.File.Exists(aTryToLoadFilename))
                aTryToLoadFilename = App.Language + ".txt";
            System.Diagnostics.Debug.WriteLine("Trying to load language file: " + aTryToLoadFilename);
            myLanguageDictionary.Load(aTryToLoadFilename);

            myTestParams = testParams;
            StartLineIndex = 0;
        }

        /// <summary>
        /// Binds a mobile distributor and looks up the context for this server, database,
        /// application ID and platform. A missing context throws; a null distributor or an empty ID
        /// leaves the context unset, which keeps mobile execution off.
        /// </summary>
        public void SetMobileEnvironment(MobileApplicationDistributor mobileApplicationDistributor, string mobileApplicationId, string platformType)
        {
            myMobileApplicationDistributor = mobileApplicationDistributor;
            if (myMobileApplicationDistributor != null &&
                !string.IsNullOrEmpty(mobileApplicationId))
            {
                myApplicationContext = myMobileApplicationDistributor.FindApplicationContext(myTestApplication.ServerName, myTestApplication.DatabaseName, mobileApplicationId, platformType);
                if (myApplicationContext == null)
                {
                    throw new Exception(string.Format("Mobile Application Context not found: {0}", mobileApplicationId));
                }
            }
        }

        /// <summary>
        /// Reads test.variables beside the current script into the variable dictionary, one
        /// name=value line at a time; a missing file leaves the dictionary as it is.
        /// </summary>
        private void LoadVariablesFromFile()
        {
            // Without a script path the log path decides which directory holds the file.
            if (string.IsNullOrEmpty(myFile))
                myFile = XmlLogPath;

            string path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(myFile), VARIA_FILE);

            if (!System.IO.File.Exists(path))
                return;

            // The file is read as UTF-16, the encoding SaveVariablesToFile writes.
            using (StreamReader fs = new StreamReader(path, Encoding.Unicode))
            {
                string line;
                int iPos;
                string key, value;

                while (fs.Peek() >= 0)
                {
                    line = fs.ReadLine();
                    // Only the first '=' splits the line, so "{Url}=a=b" stores "a=b" under
                    // "{Url}".
                    iPos = line.IndexOf(SEPARATOR_CHAR);
                    key = line.Substring(0, iPos);
                    value = line.Substring(iPos + 1);

                    // SetVariable strips '$' from the name and turns null into an empty value, so
                    // names read here match the names commands use.
                    SetVariable(key, value);
                }

                fs.Close();
            }
        }

        /// <summary>
        /// Writes every variable as name=value in UTF-16 beside the current script, replacing the
        /// whole file; RunScript calls it only when a top-level script ends.
        /// </summary>
        private void SaveVariablesToFile()
        {
            if (string.IsNullOrEmpty(myFile))
                myFile = XmlLogPath;

            string path = Path.Combine(Path.GetDirectoryName(myFile), VARIA_FILE);

            using (StreamWriter sw = new StreamWriter(path, false, Encoding.Unicode))
            {
                foreach (KeyValuePair<string, string> item in myVariables)
                    sw.WriteLine(string.Format("{0}{1}{2}", item.Key, SEPARATOR_CHAR, item.Value));

                sw.Close();
            }
        }


        #region IDisposable Members

        /// <summary>
        /// Saves the language sheet and, unless a caller owns the application, disposes the shared
        /// application.
        /// </summary>
        public void Dispose()
        {
            LanguageDictionary.Save();
            if (DisposeTestApplication && myTestApplication != null)
                myTestApplication.Dispose();
        }
        #endregion


        #region debug logging
        protected void DebugLog(string message)
        {
            DebugLog(message, null);
        }
        protected void DebugLog(string message, string context)
        {
            Debug.WriteLine(message, context);
        }
        #endregion

        /// <summary>
        /// Static so it can be called without an executor; every running executor sees the flag
        /// before its next command.
        /// </summary>
        public static void RequestAbort()
        {
            theAbortRequested = true;
        }

        /// <summary>
        /// Command-line entry point: reads the options, starts the application, and then runs a
        /// one-off mode (library name or full backup) or the list of script files. When
        /// confirmations were disabled it restores them in finally; with no arguments it only shows
        /// the usage text.
        /// </summary>
        public void Start(String[] args, bool debugMode, int windowCommand, bool gui, bool runner)
        {
            // New parameters replace those given to the constructor, so for a Start run only the
            // command line decides the options.
            BxTestExecutorParameters testParams = myTestParams = new BxTestExecutorParameters();

            DumpPrintCommandLineArgs(args);
            ExitCode = 0;
            testParams.DebugMode = debugMode;

            if (args.Length > 0)
            {
                try
                {
                    TesterGUI.Start();

                    // Every argument is scanned, including the script and log paths, which simply
                    // match no option.
                    ProcessCommandLineArgs(args, testParams);

                    if (myTestApplication == null) myTestApplication = new TXTestApplication();
                    myTestApplication.Run();

                    // SW_NONE leaves the window alone; any other value is a ShowWindow command for
                    // this process's main window.
                    if (windowCommand != SW_NONE)
                        BxWinUtil.Win_ShowWindow(mainWindowHandle, windowCommand);

                    // Remote runs never stop at debug prompts, whatever the debug flag said.
                    if (testParams.RemoteRun) testParams.DebugMode = false;

                    // Parameter(2) : used to redirect the log
                    string specLogPath = null;
                    // The second argument becomes the log location only when its parent directory
                    // exists.
                    if (args.Length > 1)
                    {
                        specLogPath = args[1];
                        if (!Directory.Exists(Path.GetDirectoryName(specLogPath))) specLogPath = null;
                    }

                    // Invoked for BuildLibraries 1; BuildLibraries 2 (when library created updated)
                    if (testParams.LibraryFN1)
                    {
                        // /libfn1 only records the database name and disposes the application; the
                        // finally block still runs.
                        LibFNResult_DatabaseName = myTestApplication.DatabaseName;
                        myTestApplication.Dispose();
                        return;
                    }

                    // Confirmation prompts are turned off in the database for the run; the finally
                    // block turns them back on on every path, including early returns and
                    // exceptions.
                    if (testParams.DisableUserConfirmations)
                    {
                        SetUserConfirmationsDisabled(testParams, true);
                    }


                    if (testParams.FullBackup)
                    {
                        // A full backup overwrites the backup file (INIT) and is not differential;
                        // the run then ends without executing any script.
                        BackupDatabase(testParams, null, true, false);
                        myTestApplication.Dispose();
                        return;
                    }

                    // args[0] is a script file or a directory of scripts.
                    string path = args[0];
                    string[] xmlList;
                    string logPath;
                    // An invalid path sets exit code 99 and runs nothing; the run ends as usual.
                    if (!ProcessPath(path, specLogPath, null, testParams, out logPath, out xmlList))
                    {
                        Console.WriteLine("Path " + path + " is invalid.");
                        ExitCode = 99;
                    }
                    else
                    {
                        // System variables are set only for the top-level executor; called scripts
                        // get variables only from the variables file.
                        this.SetSystemVariables();

                        this.RunTestFileList(null, testParams, logPath, xmlList);
                    }

                    // Closes the shared movie writer; RunScriptEnd may already have closed it.
                    if (myFlashStreamWriter != null)
                        myFlashStreamWriter.Close();
                    if (DisposeTestApplication)
                        myTestApplication.Dispose();
                    // Only a GUI run outside the runner ends the message loop here; console runs
                    // end it in finally.
                    if (gui && !runner)
                        Application.Exit();
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    if (testParams.DisableUserConfirmations)
                    {
                        SetUserConfirmationsDisabled(testParams, false);
                    }

                    // For console runs the message loop is ended on every path, exceptions
                    // included.
                    if (!gui && !runner)
                        Application.Exit();
                }
            }
            else
            {
                PrintUsageText();
            }
        }

        /// <summary>
        /// Publishes facts about the client and database as variables, e.g. "{HANA}" becomes "Y" or
        /// "N" through BoolToString, so scripts can test them in Skip expressions and values.
        /// </summary>
        private void SetSystemVariables()
        {
            this.SetVariable("{HANA}", ToValueString(BxCoreUtility.DBTYPE_HANA));


            SetVariable("{SBOCompanyName}", ToValueString(App.CompanyName));
            SetVariable("{SBODatabaseName}", ToValueString(App.DatabaseName));
            SetVariable("{SBOServerName}", ToValueString(App.ServerName));
            SetVariable("{SBOLanguage}", ToValueString(App.Language));
            SetVariable("{SBOVersion}", ToValueString(App.GetSBOBSCompany().Version));
            SetVariable("{SBODatabaseType}", ToValueString(App.GetSBOBSCompany().DbServerType));
        }

        /// <summary>
        /// Shown when Start gets no arguments.
        /// </summary>
        private static void PrintUsageText()
        {
            System.Windows.Forms.MessageBox.Show(
@"Usage: BXTestScriptExecutor4SBO <script>.xml <results>.xml [options]
BXTestScriptExecutor4SBO <scriptDirectory> <resultsDirectory> [options]
BXTestScriptExecutor4SBO <script>.xml [options]
BXTestScriptExecutor4SBO <scriptDirectory> [options]
Options:
/r supress dialogs
/m250 /m500 /m1000 /m2000 movie speed
/ns disable screen captures
/ats always take screenshots
/movie - create movie (alias for /ats
/voice - add voice to movie with TTS
/voice:<VOICESUBSTRING> - add voice, select the voice contanining SUBSTRING
/im use interactive menu opening algorithm", "BXTestScriptExecutor4SBO.exe");

        }

        private static void DumpPrintCommandLineArgs(string[] args)
        {
            foreach (string arg in args)
            {
                Debug.WriteLine("Arg=" + arg);
            }
        }

        /// <summary>
        /// Options are compared after lower-casing, so "/R" equals "/r", and arguments that match
        /// nothing are ignored. Movie speed options add up, so "/m250 /m500" adds 750 ms of pause
        /// after each command.
        /// </summary>
        private static void ProcessCommandLineArgs(string[] args, BxTestExecutorParameters testParams)
        {
            // check other params
            for (Int32 i = 0; i < args.Length; i++)
            {
                string argString = args[i].ToLower();

                switch (argString)
                {
                    case "/r": testParams.RemoteRun = true; break;
                    case "/conslog": testParams.DebugToConsole = true; break;
                    case "/ns": testParams.ScreenCaptureEnabled = false; break;
                    case "/m250": testParams.MovieSpeed += 250; break;
                    case "/m500": testParams.MovieSpeed += 500; break;
                    case "/m1000": testParams.MovieSpeed += 1000; break;
                    case "/m2000": testParams.MovieSpeed += 2000; break;
                    // /movie and /ats take a frame around every step and switch to interactive
                    // menu opening, whose activation takes frames of its own; they also minimize
                    // this process's window.
                    case "/movie":
                    case "/ats":
                        testParams.AlwaysTakeScreenShots = true;
                        testParams.UseInteractiveMenus = true;
                        BxWinLib.BxWinUtil.Win_ShowWindow(mainWindowHandle, SW_MINIMIZE); //minimize the program
                        break;
                    case "/im": testParams.UseInteractiveMenus = true; break;
                    case "/libfn1": testParams.LibraryFN1 = true; break;
                }

                // Backup options are recognised anywhere in an argument and take the path after
                // the prefix; the path is kept only when its directory exists, otherwise a message
                // is printed and the option has no effect.
                if (argString.Contains("/fullbackup:"))
                {
                    string testPath = Path.GetFullPath(argString.Replace("/fullbackup:", ""));
                    string testDir = Path.GetDirectoryName(testPath);
                    if (Directory.Exists(testDir))
                    {
                        // The stored backup path is taken from the lower-cased argument.
                        testParams.BackupPath = argString.Replace("/fullbackup:", "");
                        testParams.FullBackup = true;
                    }
                    else
                        Console.WriteLine(testDir + " doesn't exist.");
                }
                else if (argString.Contains("/autobackup:"))
                {
                    string testPath = Path.GetFullPath(argString.Replace("/autobackup:", ""));
                    string testDir = Path.GetDirectoryName(testPath);
                    if (Directory.Exists(testDir))
                    {
                        testParams.BackupPath = argString.Replace("/autobackup:", "");
                        testParams.AutoBackup = true;
                    }
                    else
                        Console.WriteLine(testDir + " doesn't exist.");
                }
                else if (argString.StartsWith("/connectionstring:"))
                {
                    // case sensitive version so path isn't converted to lowercase
                    testParams.SQLConnectionString = args[i].Substring("/connectionstring:".Length);
                }
                else if (argString.StartsWith("/voice"))
                {
                    // Any argument starting with /voice turns voice on; "/voice:abc" also selects
                    // a voice by the lower-cased text after the colon, here "abc".
                    testParams.VoiceInMovie = true;
                    if (argString.StartsWith("/voice:"))
                        testParams.VoiceSelected = argString.Substring("/voice".Length + 1);
                }
                else if (argString.StartsWith("/disableuserconfirmations"))
                {
                    testParams.DisableUserConfirmations = true;
                }
            }
        }
        /// <summary>
        /// Runs the files in order and stops at the first that fails or is missing, returning
        /// false. With AutoBackup, a differential backup named after each successful script follows
        /// it, and a failed backup ends the list with an exception.
        /// </summary>
        private bool RunTestFileList(TXTestScriptExecutor caller, BxTestExecutorParameters testParams, string specLogPath, string[] xmlList)
        {
            bool res = true;
            for (int i = 0; i < xmlList.Length; i++)
            {
                res = RunTestFile(xmlList[i], specLogPath, caller, testParams);
                if (!res)
                {
                    break;
                }
                else if (testParams.AutoBackup)
                {
                    try
                    {
                        BackupDatabase(testParams, xmlList[i], false, true);
                    }
                    catch (Exception e)
                    {
                        throw new Exception("Can't backup the database after successfully executed" + xmlList[i] + ", " + e.ToString());
                    }
                }

            }
            return res;
        }
        /// <summary>
        /// Loads one script file and runs it; a missing file returns false, which stops the file
        /// list.
        /// </summary>
        protected bool RunTestFile(string file, string specLogPath, TXTestScriptExecutor caller, BxTestExecutorParameters testParams)
        {
            if (!File.Exists(file)) return false;

            BXTestScript ts = BXTestScript.ReadXml(file);

            System.Diagnostics.Debug.WriteLine(ts);

            // Video output
            if (testParams.AlwaysTakeScreenShots)
            {
                // Each file starts a new movie input list in the working directory, overwriting
                // the previous one.
                myFlashStreamWriter = new StreamWriter(FLASHINPUTFILENAME, false, Encoding.UTF8);
                myFlashStreamWriter.WriteLine(FLASHINPUTHEADERTAG + "v" + DateTime.Now.ToString("u"));
            }
            // myFile must be set before RunScript, which uses it to find the variables file and to
            // name the log.
            this.myFile = file;
            return RunScript(ts, file, specLogPath, caller);
        }

        /// <summary>
        /// Runs the commands of a loaded script in order and stops at the first failure, stop
        /// request or abort request. A top-level run (caller null) owns and writes the XML log; a
        /// nested run appends to the caller's log and adds an end marker.
        /// </summary>
        public bool RunScript(BXTestScript ts, string file, string specLogPath, TXTestScriptExecutor caller)
        {
            if (caller == null)
            {
                // A log argument with an extension is the log file itself; otherwise it is a
                // directory, created when missing, and the log is named after the script, e.g.
                // script "Order.xml" and directory "C:\logs" give "C:\logs\Order.log.xml".
                if (Path.HasExtension(specLogPath))
                    XmlLogPath = specLogPath;
                else
                {
                    if (!IsEmpty(specLogPath) && !Directory.Exists(specLogPath))
                    {
                        Directory.CreateDirectory(specLogPath);
                    }
                    XmlLogPath = Path.Combine(specLogPath, Path.GetFileNameWithoutExtension(file)) + ".log.xml";
                }
            }
            else
                XmlLogPath = caller.XmlLogPath;

            // Variables are loaded before any command runs, so values saved by an earlier
            // top-level script are available.
            LoadVariablesFromFile();

            bool ok = true;
            if (caller != null)
            {
                // Taking over the caller's log and list places the called commands in the caller's
                // log between the Call command and its end marker.
                myExecutionLog = caller.myExecutionLog;
                myExecutedCommands = caller.myExecutedCommands;
            }

            XmlNodeList commands;
            RunScriptBegin(ts, out ok, out commands);

            TesterGUI.SetCurrentFile(this.myFile);

            // The abort flag is cleared for each script, so only a request made while this script
            // runs stops it.
            theAbortRequested = false;
            if (ts.Items != null)
            {
                for (int i = 0; i < ts.Items.Length; i++)
                {
                    IBXTestScriptCommand cmd = (IBXTestScriptCommand)ts.Items[i];

                    // A stop request is reset when it is consumed, so it does not also stop
                    // whatever runs next.
                    if (TesterGUI.StopRequested)
                    {
                        TesterGUI.StopRequested = false;
                        ok = false;
                        break;
                    }

                    if (theAbortRequested)
                    {
                        ok = false;
                        break;
                    }

                    // In case the last thread was not shut down properly abort it here before the new command is executed
                    // This is supposed to make sure that threads are terminate before a new threaded command is executed.
                    DebugLog("Executing " + cmd);
                    if (App.AutoClickThread != null)
                    {
                        if (App.AutoClickThread.IsAlive)
                        {
                            App.AutoClickThread.Abort();
                            App.AutoClickThread.Join();
                        }
                        App.AutoClickThread = null;
                    }
                    // ChooseCommandType also counts the command and applies form type inheritance
                    // before it runs.
                    ok = ChooseCommandType(ts, ok, cmd);
                    if (!ok)
                    {
                        // The failing command's index and text go to the GUI, and its status and
                        // text go to myLastErrorMessage, which RunScriptEnd prints.
                        TesterGUI.Error(i.ToString(), cmd.ExecutionStatus.Text);
                        myLastErrorMessage = cmd.ExecutionStatus.Status + "\n" + cmd.ExecutionStatus.Text;
                        break;
                    }

                    TesterGUI.StepHappened();

                    // The /m movie pause follows every command except Sleep, which waits by
                    // itself.
                    if (cmd.GetType() != typeof(BXTestScriptSleep))
                        if (myTestParams.MovieSpeed > 0)
                            Thread.Sleep(myTestParams.MovieSpeed);
                }
                // These closing steps run only when the script has items; a script without items
                // returns true and writes no log.
                TesterGUI.Stop();

                RunScriptEnd(ok);
                TesterGUI.ExecutionCompleted(ok);

                if (caller == null)
                {
                    if (myExecutionLog.ExecutionStatus == null)
                        myExecutionLog.ExecutionStatus = new ExecutionStatus();
                    // Elapsed time counts from ExecutedOn, which SetExecutionLogProperties stamped
                    // when the script began.
                    myExecutionLog.ExecutionStatus.ExecutionMillis = (int)(DateTime.Now - myExecutionLog.ExecutionStatus.ExecutedOn).TotalMilliseconds;
                    myExecutionLog.ExecutionStatus.ExecutionMillisSpecified = true;
                    myExecutionLog.Items = new object[myExecutedCommands.Count];
                    myExecutedCommands.ToArray().CopyTo(myExecutionLog.Items, 0);
                    SaveVariablesToFile();
                    // The log is serialised, the variables in its text are replaced by their
                    // current values, and the text is parsed back, so the written log shows values
                    // instead of placeholders.
                    myExecutionLog = BXTestScript.ReadXmlFromString(this.SubstituteVariable(myExecutionLog.ToXml()));
                    myExecutionLog.WriteXml(XmlLogPath);
                    // The next script of the run starts a log of its own.
                    myExecutedCommands.Clear();
                    Debug.WriteLine(myExecutionLog);
                }
                else
                {
                    // A nested run marks where its commands end in the shared log.
                    BXTestScriptCallEnd end = new BXTestScriptCallEnd();
                    end.Comments = "End of " + myFile;
                    myExecutedCommands.Add(end);
                }
            }
            return ok;
        }

        /// <summary>
        /// Runs on the auto-click thread started by CommandExecutionStarted and clicks a button on
        /// a message form. A bare parameter such as "1" means button "1" on forms of type "0";
        /// otherwise it is a ';' list of "formType,buttonUID" pairs such as "0,1;139,2". Each pair
        /// gets up to three rounds of scanning all open forms, with 2 seconds of waiting between
        /// rounds.
        /// </summary>
        private void TryToCloseAutomessageBox(object autoMessageBoxObject)
        {
            string automsgBoxParam = (string)autoMessageBoxObject;
            if (string.IsNullOrEmpty(automsgBoxParam))
                return;

            // config may contain a simple button id or a semicolon separated list of formtype,itemid
            string[] automsglist = automsgBoxParam.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            // A single entry without a comma is a button ID; "0,1" contains a comma and is read as
            // a pair.
            bool paramtypeAutoMsgIsButtonId = automsglist.Length == 1 && automsglist[0].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Length == 1;
            if (paramtypeAutoMsgIsButtonId)
            {
                automsglist = new string[] { "0," + automsgBoxParam };
            }

            foreach (string automsg in automsglist)
            {
                string[] automsgparams = automsg.Split(new char[] { ',' });
                string MessageFormTypeEx = automsgparams[0];
                string MessageFormButtonUID = automsgparams[1];
                // Three rounds, each a scan followed by a 2 second wait, give the message form
                // several seconds to appear.
                for (int i = 0; i < 3; i++)
                {
                    try
                    {
                        bool processed = false;
                        Thread.Sleep(100);
                        // Only the first open form of the given type is clicked; short sleeps
                        // separate each UI API call while the main thread carries on with the
                        // command.
                        foreach (Form form in App.Forms)
                        {
                            Thread.Sleep(100);
                            if (form.TypeEx != MessageFormTypeEx)
                                continue;
                            Thread.Sleep(100);
                            Debug.WriteLine(" BEFORE AUTO MESSAGE BOX");
                            Item item = null;
                            Thread.Sleep(100);
                            item = form.Items.Item(MessageFormButtonUID);
                            Thread.Sleep(100);
                            item.Click();
                            Thread.Sleep(100);
                            Debug.WriteLine(" AFTER AUTO MESSAGE BOX");
                            processed = true;
                            break;
                        }
                        if (processed)
                            break;
                        Thread.Sleep(2000);
                    }
                    catch (Exception ex)
                    {
                        // Any error other than a thread abort ends the whole thread after it is
                        // logged; RunScript aborts a thread that is still alive before the next
                        // command.
                        if (!(ex is ThreadAbortException))
                        {
                            Debug.WriteLine("Exception when handling AutoClickMessageBoxButton=" + automsgBoxParam + " " + ex);
                            return;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the command should run: an empty Skip runs it, and a Skip expression
        /// that evaluates to true skips it. E.g. Skip "{Qty} &gt; 3" with {Qty} = 5 becomes "5 &gt;
        /// 3", which is true, so this returns false. A non-boolean result throws, and because this
        /// runs before CommandExecutionStarted, CommandExecutionExceptioned logs the failure.
        /// </summary>
        protected bool ExecuteProcessSkip(IBXTestScriptCommand cmd)
        {
            if (IsEmpty(cmd.Skip))
            {
                return true;
            }
            else
            {
                // EvaluateDynamicExpression applies variables and NOW dates before evaluating.
                object evaluated = EvaluateDynamicExpression(cmd.Skip);
                if (evaluated is bool)
                {
                    return !(bool)evaluated;
                }
                else
                {
                    throw new CheckpointFailureException(string.Format("Skip condition must return boolean"));
                }
            }
        }

        /// <summary>
        /// Turns an optional XML attribute into a nullable value: the value when its Specified flag
        /// is set, otherwise null; used for the fields of mobile requests.
        /// </summary>
        private int? GetIntSpecified(bool specified, int value)
        {
            if (specified)
            {
                return value;
            }
            else
            {
                return null;
            }
        }
        private bool? GetBoolSpecified(bool specified, bool value)
        {
            if (specified)
            {
                return value;
            }
            else
            {
                return null;
            }
        }

        /// <summary>The command's result on the device; null when no mobile context is set or the command has no mobile request.</summary>
        protected bool? ExecuteMobile(BXTestScript ts, IBXTestScriptCommand cmd)
        {
            // Mobile path: builds a request for ClickField, CheckField, GetFieldValue, SetField,
            // LocateRow or SendText, sends it through the distributor and checks the response.
            // Exceptions reach CommandExecutionExceptioned with ignoreError false, so within this
            // method IgnoreError softens only the no-value cases below, though it is also passed
            // along in the request.
            try
            {
                if (myMobileApplicationDistributor != null && myApplicationContext != null)
                {
                    // A skipped command returns true here, before any request is built.
                    if (ExecuteProcessSkip(cmd))
                    {
                        CommandExecutionStarted(cmd);

                        BaseCommandRequest req = null;

                        {
                            // Each block casts to one command type, and a command matches at most
                            // one of them, so req is set at most once.
                            BXTestScriptClickField cmdTyped = cmd as BXTestScriptClickField;
                            if (cmdTyped != null)
                            {
                                req = new ClickCommandRequest(
                                    cmdTyped.ItemID,
                                    GetIntSpecified(cmdTyped.RowSpecified, cmdTyped.Row),
                                    this.SubstituteVariable(cmdTyped.SelectValue),
                                    cmdTyped.ClickType,
                                    cmdTyped.AutoMsgBox,
                                    GetBoolSpecified(cmdTyped.IgnoreErrorSpecified, cmdTyped.IgnoreError)
                                    );
                            }
                        }

                        {
                            BXTestScriptCheckField cmdTyped = cmd as BXTestScriptCheckField;
                            if (cmdTyped != null)
                            {
                                // Check commands need an expected value; it is compared only after
                                // the response arrives.
                                if (cmdTyped.Value != null)
                                {

                                    req = new GetFieldCommandRequest(
                                        cmdTyped.ItemID,
                                        cmdTyped.ValueType.ToString("F"),
                                        cmdTyped.Column,
                                        GetIntSpecified(cmdTyped.RowSpecified, cmdTyped.Row),
                                        GetBoolSpecified(cmdTyped.IgnoreErrorSpecified, cmdTyped.IgnoreError)
                                        );
                                }
                                else
                                {
                                    throw new ScriptErrorException("No value specified for compare");
                                }
                            }
                        }

                        {
                            BXTestScriptGetFieldValue cmdTyped = cmd as BXTestScriptGetFieldValue;
                            if (cmdTyped != null)
                            {
                                req = new GetFieldCommandRequest(
                                    cmdTyped.ItemID,
                                    cmdTyped.ValueType.ToString("F"),
                                    cmdTyped.Column,
                                    GetIntSpecified(cmdTyped.RowSpecified, cmdTyped.Row),
                                    GetBoolSpecified(cmdTyped.IgnoreErrorSpecified, cmdTyped.IgnoreError)
                                    );
                            }
                        }

                        {
                            BXTestScriptSetField cmdTyped = cmd as BXTestScriptSetField;
                            if (cmdTyped != null)
                            {
                                if (cmdTyped.Value != null)
                                {
                                    // As on the desktop, variables and NOW dates are applied and
                                    // the command's Value is rewritten in place, so the log shows
                                    // the value that was sent.
                                    cmdTyped.Value = this.SubstituteVariable(cmdTyped.Value);
                                    cmdTyped.Value = EvaluateValueExpression(cmdTyped.Value);

                                    // special handling
                                    if (!IsEmpty(cmdTyped.Expression))
                                    {
                                        // With an Expression, {Value} holds the value while it is
                                        // evaluated, and the result is stored in a variable whose
                                        // name is the value text; the request still sends the
                                        // value itself.
                                        SetVariable(VALUE_VARIABLE, cmdTyped.Value);
                                        object evalue = EvaluateDynamicExpression(cmdTyped.Expression);
                                        SetVariable(cmdTyped.Value, ToValueString(evalue));
                                    }
                                    req = new SetFieldCommandRequest(
                                        cmdTyped.ItemID,
                                        cmdTyped.ValueType.ToString("F"),
                                        cmdTyped.Column,
                                        GetIntSpecified(cmdTyped.RowSpecified, cmdTyped.Row),
                                        cmdTyped.Value,
                                        GetBoolSpecified(cmdTyped.IgnoreErrorSpecified, cmdTyped.IgnoreError)
                                        );
                                }
                                else
                                {
                                    // A missing value is a warning rather than an error, and req
                                    // stays null.
                                    AutoSaveScreenshotIfEnabled();

                                    cmdTyped.ExecutionStatus.Warning = true;
                                    cmdTyped.ExecutionStatus.WarningSpecified = true;
                                    cmdTyped.ExecutionStatus.Text = "Value not specified";
                                }
                            }
                        }

                        {
                            BXTestScriptLocateRow cmdTyped = cmd as BXTestScriptLocateRow;
                            if (cmdTyped != null)
                            {
                                req = new LocateRowCommandRequest(
                                    cmdTyped.ItemID,
                                    cmdTyped.Column,
                                    GetIntSpecified(cmdTyped.RowSpecified, cmdTyped.Row),
                                    cmdTyped.Value,
                                    GetBoolSpecified(cmdTyped.IgnoreErrorSpecified, cmdTyped.IgnoreError)
                                    );
                            }
                        }

                        {
                            BXTestScriptSendText cmdTyped = cmd as BXTestScriptSendText;
                            if (cmdTyped != null)
                            {
                                // Send text goes to the device as written, without variable
                                // substitution or key translation.
                                req = new SendTextCommandRequest(cmdTyped.Text);
                            }
                        }

                        // No request means the command has no mobile form, and null hands it to
                        // the desktop handlers.
                        if (req == null)
                            return null;
                        // The distributor sends the request to the device and returns its
                        // response; a null response is a script error further down.
                        BaseCommandResponse res = myMobileApplicationDistributor.Execute(myApplicationContext, req);
                        if (res != null)
                        {
                            if (res.Ok)
                            {
                                if (cmd is BXTestScriptGetFieldValue)
                                {
                                    ValueCommandResponse resTyped = res as ValueCommandResponse;
                                    BXTestScriptGetFieldValue cmdTyped = cmd as BXTestScriptGetFieldValue;

                                    // A returned value is stored in the command's variable,
                                    // through its Expression when one is given with {Field}
                                    // holding the raw value; e.g. Expression "{Field} * 2" with a
                                    // value of 21 stores "42".
                                    if (resTyped.Value != null)
                                    {
                                        if (!IsEmpty(cmdTyped.Expression))
                                        {
                                            SetVariable(FIELD_VARIABLE, ToValueString(resTyped.Value));
                                            object evalue = EvaluateDynamicExpression(cmdTyped.Expression);
                                            SetVariable(cmdTyped.Variable, ToValueString(evalue));
                                        }
                                        else
                                        {
                                            SetVariable(cmdTyped.Variable, ToValueString(resTyped.Value));
                                        }
                                    }
                                    else
                                    {
                                        // A missing value fails the command unless IgnoreError is
                                        // specified and true.
                                        if (
                                            !cmdTyped.IgnoreErrorSpecified ||
                                           (cmdTyped.IgnoreErrorSpecified && !cmdTyped.IgnoreError)
                                           )
                                        {
                                            res.Ok = false;
                                            res.ErrorMessage = "No value found.";
                                        }
                                    }
                                }
                                else if (cmd is BXTestScriptCheckField)
                                {
                                    ValueCommandResponse resTyped = res as ValueCommandResponse;
                                    BXTestScriptCheckField cmdTyped = cmd as BXTestScriptCheckField;

                                    if (resTyped.Value != null)
                                    {
                                        string format = null;
                                        if (!IsEmpty(cmdTyped.Format))
                                        {
                                            format = SubstituteVariable(cmdTyped.Format);
                                        }

                                        // wird aus einem objekt eine "valide" feldvalidierung
                                        string val = GetStringFromTypedValue(cmdTyped.ValueType, resTyped.Value as string, format);

                                        if (!IsEmpty(cmdTyped.Expression))
                                        {
                                            SetVariable(FIELD_VARIABLE, val);
                                            object evalue = EvaluateDynamicExpression(cmdTyped.Expression);
                                            val = ToValueString(evalue);
                                        }

                                        var subValue = SubstituteVariable(cmdTyped.Value);
                                        // The expected value gets variables and NOW dates before
                                        // it is normalised.
                                        var evalValue = EvaluateValueExpression(subValue);

                                        string neededValue = GetStringFromTypedValue(cmdTyped.ValueType, evalValue, format);
                                        {
                                            // convert from Strings from SAP UI to our language
                                            var compareToValue = neededValue;
                                            if (cmdTyped.ValueType == VariableType.String)
                                            {
                                                // Expected strings are translated into the client
                                                // language and trimmed; the value read from the
                                                // device is not trimmed.
                                                compareToValue = this.LanguageDictionary.LanguageTransform(compareToValue).Trim();
                                            }

                                            // FieldValidation throws a checkpoint failure on
                                            // mismatch; no context is passed, so the item ID names
                                            // the field in its messages.
                                            FieldValidation(cmdTyped.Op, val, compareToValue, neededValue, evalValue, subValue, cmdTyped.Value, cmdTyped.Condition, null, cmdTyped.ItemID);
                                        }
                                    }
                                    else
                                    {
                                        if (
                                            !cmdTyped.IgnoreErrorSpecified ||
                                           (cmdTyped.IgnoreErrorSpecified && !cmdTyped.IgnoreError)
                                           )
                                        {
                                            res.Ok = false;
                                            res.ErrorMessage = "No value found.";
                                        }
                                    }
                                }
                                else if (cmd is BXTestScriptSendText)
                                {
                                    //Wait for focus change.
                                    Thread.Sleep(100);
                                }
                            }

                            // A failed response becomes a script error with the device's message,
                            // or a generic message when none came back.
                            if (!res.Ok)
                            {
                                if (string.IsNullOrEmpty(res.ErrorMessage))
                                {
                                    res.ErrorMessage = "Not specified error.";
                                }

                                throw new ScriptErrorException(res.ErrorMessage);
                            }
                        }
                        else
                        {
                            throw new ScriptErrorException("No command response");
                        }

                        // Completion also waits for the auto-click thread and checks for the error
                        // form, as it does on the desktop.
                        CommandExecutionCompleted(cmd);
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from building the request, evaluating expressions or checking the
                // response all end here.
                return CommandExecutionExceptioned(false, cmd, ex);
            }

            return null;
        }

        /// <summary>
        /// Counts the command, then tries mobile execution and otherwise picks the desktop Execute
        /// overload by runtime type. Commands that name no FormType take the last one used, and
        /// commands that name one make it the new default: a ClickField on form 139 followed by a
        /// SetField without FormType sets a field on form 139. Command types not listed keep the
        /// incoming ok.
        /// </summary>
        protected bool ChooseCommandType(BXTestScript ts, bool ok, IBXTestScriptCommand cmd)
        {
            Type commandType = cmd.GetType();
            int count;
            if (!theCommandCounters.TryGetValue(commandType, out count)) count = 0;
            theCommandCounters[commandType] = ++count;

            // Mobile execution is tried first. It returns null when no mobile context is set or the
            // command is not a mobile one, which falls back to the desktop handlers. A mobile
            // command's result, failed or not, is the command's result.
            bool? mobileOk = ExecuteMobile(ts, cmd);
            if (mobileOk.HasValue)
                ok = mobileOk.Value;
            else
            {
                // Old pattern
                if (cmd is BXTestScriptActivateMenu)
                {
                    ok = Execute((BXTestScriptActivateMenu)cmd);
                }
                else if (cmd is BXTestScriptWaitEvent)
                {
                    ok = Execute((BXTestScriptWaitEvent)cmd);
                }
                else if (cmd is BXTestScriptCallModule)
                {
                    ok = Execute((BXTestScriptCallModule)cmd);
                }
                else if (cmd is BXTestScriptReportScreenshot)
                {
                    ok = Execute((BXTestScriptReportScreenshot)cmd);
                }
                else if (cmd is BXTestScriptClickField)
                {
                    // Writing the inherited FormType into the command also puts it into the log.
                    if (((BXTestScriptClickField)cmd).FormType == null)
                        ((BXTestScriptClickField)cmd).FormType = theFormType;
                    else
                        theFormType = ((BXTestScriptClickField)cmd).FormType;
                    ok = Execute((BXTestScriptClickField)cmd);
                }
                else if (cmd is BXTestScriptSleep)
                {
                    ok = Execute((BXTestScriptSleep)cmd);
                }
                else if (cmd is BXTestScriptSendText)
                {
                    ok = Execute((BXTestScriptSendText)cmd);
                }
                else if (cmd is BXTestScriptComment)
                {
                    ok = Execute((BXTestScriptComment)cmd);
                }
                else if (cmd is BXTestScriptCheckField)
                {
                    if (((BXTestScriptCheckField)cmd).FormType == null)
                        ((BXTestScriptCheckField)cmd).FormType = theFormType;
                    else
                        theFormType = ((BXTestScriptCheckField)cmd).FormType;
                    ok = Execute((BXTestScriptCheckField)cmd);
                }
                else if (cmd is BXTestScriptCheckVariable)
                {
                    ok = Execute((BXTestScriptCheckVariable)cmd);
                }
                else if (cmd is BXTestScriptGetFieldValue)
                {
                    if (((BXTestScriptGetFieldValue)cmd).FormType == null)
                        ((BXTestScriptGetFieldValue)cmd).FormType = theFormType;
                    else
                        theFormType = ((BXTestScriptGetFieldValue)cmd).FormType;
                    ok = Execute((BXTestScriptGetFieldValue)cmd);
                }
                else if (cmd is BXTestScriptSetField)
                {
                    if (((BXTestScriptSetField)cmd).FormType == null)
                        ((BXTestScriptSetField)cmd).FormType = theFormType;
                    else
                        theFormType = ((BXTestScriptSetField)cmd).FormType;
                    ok = Execute((BXTestScriptSetField)cmd);
                }
                else if (cmd is BXTestScriptCheckForm)
                {
                    if (((BXTestScriptCheckForm)cmd).FormType == null)
                        ((BXTestScriptCheckForm)cmd).FormType = theFormType;
                    else
                        theFormType = ((BXTestScriptCheckForm)cmd).FormType;
                    ok = Execute((BXTestScriptCheckForm)cmd);
                }
                else if (cmd is BXTestScriptLocateRow)
                {
                    if (((BXTestScriptLocateRow)cmd).FormType == null)
                        ((BXTestScriptLocateRow)cmd).FormType = theFormType;
                    else
                        theFormType = ((BXTestScriptLocateRow)cmd).FormType;
                    ok = Execute((BXTestScriptLocateRow)cmd);
                }
                else if (cmd is BXTestScriptCheckDBValues)
                {
                    ok = Execute((BXTestScriptCheckDBValues)cmd, ts);
                }
                else if (cmd is BXTestScriptSetFormPosition)
                {
                    if (((BXTestScriptSetFormPosition)cmd).FormType == null)
                        ((BXTestScriptSetFormPosition)cmd).FormType = theFormType;
                    else
                        theFormType = ((BXTestScriptSetFormPosition)cmd).FormType;
                    ok = Execute((BXTestScriptSetFormPosition)cmd);
                }
                else if (cmd is BXTestScriptUserConfirmation)
                {
                    // Remote runs skip user confirmations, which then count as success.
                    if (!RemoteRun)
                    {
                        ok = Execute((BXTestScriptUserConfirmation)cmd);
                    }
                }
                else if (cmd is BXTestScriptScreenshot)
                {
                    // With /ns no screenshot is taken and the command counts as success.
                    if (ScreenCaptureEnabled)
                    {
                        ok = Execute((BXTestScriptScreenshot)cmd);
                    }
                }
                else if (cmd is BXTestScriptCall)
                {
                    ok = Execute((BXTestScriptCall)cmd);
                }
                else if (cmd is BXTestScriptCallEnd)
                {
                    // see Execute(BXTestScriptCallEnd cmd)
                }
                else if (cmd is BXTestScriptBreakPoint)
                {
                    ok = Execute((BXTestScriptBreakPoint)cmd);
                }
                else if (cmd is BXTestScriptSetVariable)
                {
                    ok = Execute((BXTestScriptSetVariable)cmd);
                }
                else if (cmd is BXTestScriptSetTestUserDataSource)
                {
                    ok = Execute((BXTestScriptSetTestUserDataSource)cmd);
                }
                else if (cmd is BXTestScriptMessageBoardSend)
                {
                    ok = Execute((BXTestScriptMessageBoardSend)cmd);
                }
            }

            return ok;
        }

        /// <summary>
        /// Finishes a script: takes the last frame and closes the movie list; on success it builds
        /// the movie and marks the log OK, and on failure or stop it marks a script error, prints
        /// the last message and sets ExitCode to 5.
        /// </summary>
        protected void RunScriptEnd(bool ok)
        {
            // With both points equal, the final frame shows no pointer movement.
            myPrevCoord = myCurrCoord;
            AutoSaveScreenshotIfEnabled();

            if (myFlashStreamWriter != null)
                myFlashStreamWriter.Close();

            // A stop request that the loop has not consumed counts as failure.
            if (ok && !TesterGUI.StopRequested)
            {
                if (myTestParams.AlwaysTakeScreenShots)
                {
                    // The movie is named after the script and the client language, e.g.
                    // "Order.xml" with language L gives "Order.xml.L.swf" in the working
                    // directory.
                    string swfFile = Path.GetFileName(myFile) + "." + App.Language + ".swf";
                    new TxFlashMovieGenerator.Program().SBOImageMovie(FLASHINPUTFILENAME, swfFile, myTestParams.VoiceInMovie, myTestParams.VoiceSelected);
                }
                myExecutionLog.ExecutionStatus.Status = "OK";
            }
            else
            {
                SetExecutionStatusForScriptError();
                if (!IsEmpty(myLastErrorMessage))
                    Console.WriteLine(myLastErrorMessage);
                ExitCode = 5;
            }
        }

        private void SetExecutionStatusForScriptError()
        {
            myExecutionLog.ExecutionStatus.ScriptError = true;
            myExecutionLog.ExecutionStatus.ScriptErrorSpecified = true;
            myExecutionLog.ExecutionStatus.Status = "ScriptError";
        }

        /// <summary>
        /// Prepares the log header and turns on collection of item and progress bar events, which
        /// WaitEvent and the error form check read; it also returns the script's elements as XML
        /// nodes.
        /// </summary>
        protected void RunScriptBegin(BXTestScript ts, out bool ok, out XmlNodeList xmlTags)
        {
            if (ts == null || ts.Items == null)
            {
                ok = true;
                xmlTags = null;
            }
            else
            {
                SetExecutionLogProperties(ts);

                App.CollectItemEvents = true;
                App.CollectProgressBarEvents = true;
                ok = true;

                XmlDocument doc = new XmlDocument();
                string xml = ts.ToXml();
                xml = xml.Replace("xmlns=\"http://tempuri.org/BXTestScript.xsd\"", "");
                doc.LoadXml(xml);

                xmlTags = doc.GetElementsByTagName("BXTestScript")[0].ChildNodes;
            }
        }

        /// <summary>
        /// Copies the script's header into the log and stamps the start time used for
        /// ExecutionMillis.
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
        /// Logs the command as started and arms its per-command options: an auto-click thread when
        /// AutoMsgBox is given, and TraceEvents when it is specified. Execute overloads call it
        /// only after ExecuteProcessSkip allows the command, so skipped commands never enter the
        /// log.
        /// </summary>
        protected void CommandExecutionStarted(IBXTestScriptCommand cmd)
        {
            if (cmd.ExecutionStatus == null)
            {
                cmd.ExecutionStatus = new ExecutionStatus();
            }

            if (myTestParams.DebugToConsole)
                Console.WriteLine(cmd.ToString());
            myExecutedCommands.Add(cmd);
            cmd.ExecutionStatus.ExecutedOn = DateTime.Now;
            cmd.ExecutionStatus.ExecutedOnSpecified = true;

            // Trace events option (default is TraceEvents="Always")
            // reset to default for every command in the script
            if (cmd is IBXTestScriptCommandWithAutoMsgBoxAndTraceEvents)
            {
                IBXTestScriptCommandWithAutoMsgBoxAndTraceEvents cmdTyped = cmd as IBXTestScriptCommandWithAutoMsgBoxAndTraceEvents;

                // auto messagebox handling option
                string automsgBoxParam = cmdTyped.AutoMsgBox;
                if (!IsEmpty(automsgBoxParam))
                {
                    DebugLog("AutoClickMessageBoxButton set to " + automsgBoxParam, "CommandExecutionStarted");
                    // The thread runs alongside the command's action; CommandExecutionCompleted
                    // waits for it to end, and RunScript aborts one still alive before the next
                    // command.
                    App.AutoClickThread = new Thread(new ParameterizedThreadStart(TryToCloseAutomessageBox));
                    App.AutoClickThread.Start(automsgBoxParam);
                }


                // trace events option
                if (cmdTyped.TraceEventsSpecified)
                {
                    // TraceEvents stays set on the application for later commands until another
                    // command specifies it.
                    App.TraceEvents = cmdTyped.TraceEvents;
                    DebugLog("TraceEvents set to " + cmdTyped.TraceEvents, "CommandExecutionStarted");
                }
            }
        }

        /// <summary>
        /// Ends a command: waits for the auto-click thread, fails with the error form's message if
        /// such a form was loaded, and otherwise sets status OK with the elapsed milliseconds.
        /// </summary>
        protected void CommandExecutionCompleted(IBXTestScriptCommand cmd)
        {
            while (App.AutoClickThread != null && App.AutoClickThread.IsAlive) Thread.Sleep(100);

            // search event log explicitly for BX Exception events
            BxItemEvent evt = FindERROREvent();
            if (evt != null)
            {
                int last_evt_index = -1;
                // The message is read from the form that GetLastForm returns for the error form
                // type.
                Form activeform = App.GetLastForm(ERROR_FORM_TYPE_CODE, ref last_evt_index);
                Item errItem = activeform.Items.Item(UID_ERRORMESSAGE);
                EditText et = (EditText)errItem.Specific;

                throw new CheckpointFailureException(string.Format("Bx exception occured: {0}", et.Value));
            }

            SetExecutionStatusForOK(cmd);
        }

        private static void SetExecutionStatusForOK(IBXTestScriptCommand cmd)
        {
            cmd.ExecutionStatus.Status = "OK";
            cmd.ExecutionStatus.ExecutionMillis = (int)(DateTime.Now - cmd.ExecutionStatus.ExecutedOn).TotalMilliseconds;
            cmd.ExecutionStatus.ExecutionMillisSpecified = true;
        }

        /// <summary>
        /// Returns the first collected FORM_LOAD event of the error form type, or null.
        /// </summary>
        protected BxItemEvent FindERROREvent()
        {
            foreach (BxItemEvent evt in App.CollectedItemEvents)
            {
                if (evt.EventType == BoEventTypes.et_FORM_LOAD && evt.FormTypeEx == ERROR_FORM_TYPE_CODE)
                    return evt;
            }

            return null;
        }

        /// <summary>
        /// Turns a command's exception into its log status and the script's continue flag.
        /// Checkpoint failures and script errors become warnings and return true when ignoreError
        /// is set, and otherwise fail; any other exception is a program error that always fails,
        /// and its full exception text replaces the message.
        /// </summary>
        protected bool CommandExecutionExceptioned(bool ignoreError, IBXTestScriptCommand cmd, Exception e)
        {
            // In case the script execution has been stopped this exception should be fired so that
            // the next loop to run the following test is not entered
            if (e is ThreadAbortException)
            {
                throw e;
            }

            // A command that failed before it started (its Skip expression, say) is logged here.
            if (cmd.ExecutionStatus == null)
            {
                cmd.ExecutionStatus = new ExecutionStatus { ExecutedOn = DateTime.Now, ExecutedOnSpecified = true };
                myExecutedCommands.Add(cmd);
            }
            cmd.ExecutionStatus.Text = e.Message;
            // Elapsed time counts from the start stamp, also for commands that are logged here for
            // the first time.
            cmd.ExecutionStatus.ExecutionMillis = (int)(DateTime.Now - cmd.ExecutionStatus.ExecutedOn).TotalMilliseconds;
            cmd.ExecutionStatus.ExecutionMillisSpecified = true;
            bool res = true;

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
                        res = false;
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
                        res = false;
                    }
                }
                else
                {
                    SetExecutionStatusForProgramError(cmd, e);
                    res = false;
                }
            }

            return res;
        }

        /// <summary>
        /// Program errors store the whole exception text, stack trace included, as the status text.
        /// </summary>
        private static void SetExecutionStatusForProgramError(IBXTestScriptCommand cmd, Exception e)
        {
            cmd.ExecutionStatus.ProgramError = true;
            cmd.ExecutionStatus.ProgramErrorSpecified = true;
            cmd.ExecutionStatus.Status = "ProgramError";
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
        /// Resizes the client window to the WIDTH and HEIGHT parameters and keeps its position;
        /// both parameters are required.
        /// </summary>
        protected void Module_ResizeSBO(Dictionary<string, string> parameters)
        {
            Rectangle sboRect = BxWinUtil.GetSBOWindowPosition();
            if (!parameters.ContainsKey("WIDTH") || !parameters.ContainsKey("HEIGHT"))
                throw new Exception("ResizeSBO module needs WIDTH and HEIGHT parameters!");
            sboRect.Width = BxCoreUtility.IntParse(parameters["WIDTH"]);
            sboRect.Height = BxCoreUtility.IntParse(parameters["HEIGHT"]);
            BxWinUtil.SetSBOWindowPosition(sboRect);
        }
        /// <summary>
        /// With SAMEASSBO the report viewer window takes the client window's position and size;
        /// otherwise WIDTH and HEIGHT are required and the viewer keeps its position.
        /// </summary>
        protected void Module_ResizeAcrobat(Dictionary<string, string> parameters)
        {
            Rectangle acrobatRect = BxWinUtil.GetAdobeWindowPosition();
            if (parameters.ContainsKey("SAMEASSBO"))
            {
                Rectangle sboRect = BxWinUtil.GetSBOWindowPosition();
                BxWinUtil.SetAdobeWindowPosition(sboRect);
            }
            else
            {
                if (!parameters.ContainsKey("WIDTH") || !parameters.ContainsKey("HEIGHT"))
                    throw new Exception("ResizeAcrobat module needs WIDTH and HEIGHT parameters!");
                acrobatRect.Width = BxCoreUtility.IntParse(parameters["WIDTH"]);
                acrobatRect.Height = BxCoreUtility.IntParse(parameters["HEIGHT"]);
                BxWinUtil.SetAdobeWindowPosition(acrobatRect);
            }
        }
        protected void Module_HideAcrobat()
        {
            DebugLog("Minimizing Acrobat...");
            BxWinUtil.HideAcrobatWindow();
        }
        protected void Module_QuitAcrobat()
        {
            DebugLog("Quitting Acrobat...");
            BxWinUtil.QuitAcrobat();
        }

        /// <summary>
        /// Starts each parameter value as a program and waits for it to exit before starting the
        /// next. A value without ":\" counts as relative to the script's directory, so
        /// "tools\prep.bat" runs from the script folder.
        /// </summary>
        protected void Module_Execute(Dictionary<string, string> parameters)
        {
            foreach (var procName in parameters.Values)
            {
                string absoluteProcName;
                if (!procName.Contains(":\\")) //Checking whether file contains absolute path name
                    absoluteProcName = Path.GetDirectoryName(this.myFile) + "\\" + procName;
                else
                    absoluteProcName = procName;

                Process process = Process.Start(absoluteProcName);
                process.WaitForExit();

            }
        }

        /// <summary>
        /// Drives an installer or uninstaller window by polling every 500 ms for up to 300 seconds.
        /// It finds the window by title, brings it to the front, answers with Y (uninstall) or
        /// Enter (install), and returns as soon as the window is gone. If nothing finishes in time,
        /// the loop ends and the module returns without error.
        /// </summary>
        protected void Module_InstallBXAddOn(Dictionary<string, string> parameters)
        {
            DateTime start = DateTime.Now;
            int waittime = 300;

            InstallAddOnState state = InstallAddOnState.WaitingForInstall;
            if (parameters.ContainsKey("UNINSTALL"))
                state = InstallAddOnState.WaitingForUnInstall;

            while ((DateTime.Now - start).TotalSeconds < waittime)
            {
                // uninstall
                if (state == InstallAddOnState.WaitingForUnInstall)
                {
                    Process uninstall = BxWinUtil.FindProcessByNameOrWindowTitlePartMatch(null, "Uninstall");
                    if (uninstall != null)
                    {
                        DebugLog("Found uninstall...");
                        BxWinUtil.Win_SetForegroundWindow(uninstall.MainWindowHandle);
                        SendKeys.SendWait("Y");
                        state = InstallAddOnState.WaitingForUnInstallToFinish;
                    }
                }

                // Uninstall mode never moves on to the install branch; it returns once the
                // uninstaller window has closed.
                if (state == InstallAddOnState.WaitingForUnInstallToFinish)
                {
                    DebugLog("Waiting for uninstall to finish...");
                    Process uninstall = BxWinUtil.FindProcessByNameOrWindowTitlePartMatch(null, "Uninstall");
                    if (uninstall == null)
                    {
                        return;
                    }
                }
                else
                {
                    // install
                    if (state == InstallAddOnState.WaitingForInstallToFinish)
                    {
                        DebugLog("Waiting for install to finish...");

                        Process setup = BxWinUtil.FindProcessByNameOrWindowTitlePartMatch(null, "Setup");
                        if (setup == null)
                        {
                            return;
                        }
                    }

                    if (state == InstallAddOnState.WaitingForInstall)
                    {
                        Process setup = BxWinUtil.FindProcessByNameOrWindowTitlePartMatch(null, "Setup");
                        if (setup != null)
                        {
                            DebugLog("Found setup...");
                            // The window is brought to the front twice, with pauses, before Enter
                            // is sent.
                            BxWinUtil.Win_SetForegroundWindow(setup.MainWindowHandle);
                            System.Threading.Thread.Sleep(500);
                            BxWinUtil.Win_SetForegroundWindow(setup.MainWindowHandle);
                            System.Threading.Thread.Sleep(200);
                            SendKeys.SendWait("{ENTER}");
                            state = InstallAddOnState.WaitingForInstallToFinish;
                        }
                    }
                }
                System.Threading.Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Runs other script files as one nested step. The callee shares the application,
        /// parameters, log and command list with this executor but keeps its own variables, loaded
        /// from the variables file beside its scripts.
        /// </summary>
        public bool Execute(BXTestScriptCall cmd)
        {
            try
            {
                bool ok = false;

                if (ExecuteProcessSkip(cmd))
                {

                    CommandExecutionStarted(cmd);

                    string logPath;
                    string[] xmlList;
                    // A path that is not found fails the command, and so does a called script
                    // that fails.
                    ok = ProcessPath(cmd.Path, null, this, myTestParams, out logPath, out xmlList);

                    IBxTesterGUI origGUI = TesterGUI;
                    TesterGUI = new DummyTesterGUI();
                    // The nested executor gets a dummy GUI, so the called scripts do not drive the
                    // window. The original GUI is put back afterwards, also when an exception is
                    // thrown.
                    try
                    {
                        // With DisposeTestApplication false, disposing the callee keeps the shared
                        // application open, though its Dispose still saves its language sheet; the
                        // callee gets this executor as caller, so it writes no log of its own.
                        using (TXTestScriptExecutor callee = new TXTestScriptExecutor(App, myTestParams, "") { DisposeTestApplication = false })
                            if (!callee.RunTestFileList(this, myTestParams, logPath, xmlList))
                                throw new ScriptErrorException("Called script failed: " + cmd.Path);
                    }
                    finally
                    {
                        TesterGUI = origGUI;
                    }

                    CommandExecutionCompleted(cmd);
                }

                // ok is ProcessPath's result; a failed callee has already thrown at this point.
                return ok;
            }
            catch (Exception ex)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, ex);
            }
        }

        /// <summary>
        /// Runs a named helper module. Parameter names are upper-cased, so "Width" and "WIDTH" are
        /// the same name, and a repeated name throws from Dictionary.Add. Module names must match
        /// exactly; an unknown one is a program error, and IgnoreError does not soften it.
        /// </summary>
        public bool Execute(BXTestScriptCallModule cmd)
        {
            try
            {
                if (ExecuteProcessSkip(cmd))
                {

                    CommandExecutionStarted(cmd);
                    Dictionary<string, string> parameters = new Dictionary<string, string>();
                    if (cmd.Parameter != null)
                    {
                        foreach (var param in cmd.Parameter)
                            parameters.Add(param.Name.ToUpper(), param.Value);
                    }

                    if (cmd.ModuleName == "QuitAcrobat")
                        Module_QuitAcrobat();
                    else if (cmd.ModuleName == "HideAcrobat")
                        Module_HideAcrobat();
                    else if (cmd.ModuleName == "ResizeSBO")
                        Module_ResizeSBO(parameters);
                    else if (cmd.ModuleName == "ResizeAcrobat")
                        Module_ResizeAcrobat(parameters);
                    else if (cmd.ModuleName == "InstallBXAddOn")
                        Module_InstallBXAddOn(parameters);
                    else if (cmd.ModuleName == "Executable")
                        Module_Execute(parameters);
                    else
                        throw new Exception("Unknown module: " + cmd.ModuleName);

                    CommandExecutionCompleted(cmd);
                }
                return true;
            }
            catch (Exception ex)
            {
                return CommandExecutionExceptioned(false, cmd, ex);
            }
        }



        /// <summary>
        /// Takes a report screenshot: waits for the viewer, resizes it, records the text as a movie
        /// caption through a Comment command, and then may minimize or quit the viewer.
        /// </summary>
        public bool Execute(BXTestScriptReportScreenshot cmd)
        {
            try
            {
                if (ExecuteProcessSkip(cmd))
                {

                    CommandExecutionStarted(cmd);
                    Thread.Sleep(5000); //It's necessary because of the time that it takes to display the report window.                

                    Dictionary<string, string> parameters = new Dictionary<string, string>();

                    if (cmd.ResizeToSBOSize)
                    {
                        parameters.Add("SAMEASSBO", "TRUE");
                    }

                    Module_ResizeAcrobat(parameters);
                    Thread.Sleep(1000);
                    BXTestScriptComment cmdComment = new BXTestScriptComment();
                    cmdComment.Text = cmd.Text;
                    cmdComment.Position = cmd.Position;
                    cmdComment.PositionSpecified = cmd.PositionSpecified;
                    // The nested Comment is logged as its own command entry before this command
                    // completes.
                    Execute(cmdComment);

                    if (cmd.MinimizeAfter)
                    {
                        Module_HideAcrobat();
                    }
                    Thread.Sleep(5000); //It's necessary because of the time that it takes to redisplay the report window.   

                    if (cmd.ExitReportViewer)
                    {
                        Module_QuitAcrobat();
                    }

                    CommandExecutionCompleted(cmd);
                }
                return true;
            }
            catch (Exception ex)
            {
                return CommandExecutionExceptioned(false, cmd, ex);
            }
        }

        /// <summary>
        /// Opens a menu entry by ID, title or wildcard. With Check given, the entry is activated
        /// only when its checked state differs from Check: Check true and Checked false activates
        /// it, Check true and Checked true leaves it. UI errors become script errors, so
        /// IgnoreError can turn them into warnings.
        /// </summary>
        public bool Execute(BXTestScriptActivateMenu cmd)
        {
            try
            {
                if (ExecuteProcessSkip(cmd))
                {
                    CommandExecutionStarted(cmd);

                    myPrevCoord = myCurrCoord;

                    if (myTestParams.AlwaysTakeScreenShots)
                    {
                        if (!myTestParams.UseInteractiveMenus)
                        {
                            // Non-interactive activation gets one frame before the menu opens;
                            // interactive activation takes its own frames through the callback.
                            this.myCommentForNextScreenshot = "Activate menu " + cmd.Comments + " (UID: " + cmd.MenuID + ")";
                            this.AutoSaveScreenshotIfEnabled();
                        }
                    }

                    if (cmd.CheckSpecified)
                    {
                        MenuItem menuItem = null;
                        try
                        {
                            menuItem = App.Menus.Item(cmd.MenuID);
                        }
                        catch (Exception ex)
                        {
                            throw new ScriptErrorException(ex.Message);
                        }
                        if (cmd.Check ^ menuItem.Checked)
                            menuItem.Activate();
                    }
                    else
                    {
                        try
                        {
                            if (myTestParams.UseInteractiveMenus)
                            {
                                TXTestApplication.AutoScreenshotCallback screenShot = myTestParams.ScreenCaptureEnabled ? new TXTestApplication.AutoScreenshotCallback(AutoSaveScreenshotIfEnabled) : null;
                                // Frames taken by the interactive path carry this caption.
                                myForcedComment = "*DELAY*";
                                App.ActivateMenuItemInteractive(cmd.MenuID, screenShot);
                                myForcedComment = null;
                            }
                            else
                            {
                                if (cmd.MenuTitle != null)
                                {
                                    cmd.MenuTitle = LanguageDictionary.LanguageTransform(cmd.MenuTitle);
                                    App.ActivateMenuItemByName(cmd.MenuTitle);
                                }
                                else if (cmd.MenuID.Contains("*"))
                                {
                                    //Remove wildcard and replace with active form type
                                    //Then find a match to the menu id

                                    Menus menu = App.Forms.ActiveForm.Menu;
                                    // The '*' is dropped, and the first entry of the active form's
                                    // menu whose UID starts with the rest, ignoring case, is
                                    // activated; with no match nothing happens.
                                    string menuIDWildcard = cmd.MenuID.Replace("*", "");
                                    foreach (MenuItem item in menu)
                                    {
                                        if (item.UID.StartsWith(menuIDWildcard, true, CultureInfo.CurrentUICulture))
                                        {
                                            item.Activate();
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    App.ActivateMenuItem(cmd.MenuID);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            throw new ScriptErrorException(ex.Message);
                        }
                    }
                    CommandExecutionCompleted(cmd);
                }
                return true;
            }
            catch (Exception ex)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, ex);
            }
        }

        /// <summary>
        /// Asks the person running the test; answering No fails the checkpoint. ChooseCommandType
        /// skips this command on remote runs.
        /// </summary>
        public bool Execute(BXTestScriptUserConfirmation cmd)
        {
            try
            {
                if (ExecuteProcessSkip(cmd))
                {
                    CommandExecutionStarted(cmd);

                    if (MessageBox.Show("IS THIS VALID?\n\n" + cmd.Message, "User Confirmation", MessageBoxButtons.YesNo) == DialogResult.No)
                    {
                        throw new CheckpointFailureException(string.Format("\"{0}\" is not valid.", cmd.Message));
                    }

                    CommandExecutionCompleted(cmd);
                }
                return true;
            }
            catch (Exception ex)
            {
                return CommandExecutionExceptioned(false, cmd, ex);
            }
        }

        public bool Execute(BXTestScriptCallEnd cmd)
        {
            try
            {
                if (ExecuteProcessSkip(cmd))
                {
                    CommandExecutionStarted(cmd);

                    CommandExecutionCompleted(cmd);
                }
                return true;
            }
            catch (Exception ex)
            {
                return CommandExecutionExceptioned(false, cmd, ex);
            }
        }

        /// <summary>
        /// Cancel returns false without completing the command, which stops the script; OK
        /// continues.
        /// </summary>
        public bool Execute(BXTestScriptBreakPoint cmd)
        {
            try
            {
                if (ExecuteProcessSkip(cmd))
                {
                    CommandExecutionStarted(cmd);

                    // ask test application to break
                    if (MessageBox.Show("BreakPoint occured. Press OK to continue, Cancel to stop the script.", "Breakpoint", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
                        return false;

                    CommandExecutionCompleted(cmd);
                }
                return true;
            }
            catch (Exception ex)
            {
                return CommandExecutionExceptioned(false, cmd, ex);
            }
        }



        /// <summary>
        /// Frame counter used in screenshot file names; static and never reset, so numbering
        /// continues across scripts in one process.
        /// </summary>
        protected static int myImageCounter = 0;

        /// <summary>
        /// Takes a movie frame when AlwaysTakeScreenShots is on. It saves the screen and appends a
        /// movie input line with the image name, the previous and current pointer points, the
        /// caption and its position. It then clears the caption and moves the previous point up to
        /// the current one.
        /// </summary>
        public void AutoSaveScreenshotIfEnabled()
        {
            if (!myTestParams.AlwaysTakeScreenShots)
            {
                return;
            }

            // Generate file name like SupplierPaymentAddWithCheck00042.png, to garantee a distinct flash/xml key on the web side rendered by the flash.
            // changed from iImageCounter.ToStrinv("D") to ...ToString()); findings are that the former is NOT working in Chinese version !
            string file = Path.GetFileName(myFile + (++myImageCounter).ToString() + ".png");
            SaveScreenshot(null, file);

            // A forced caption, when set, wins over the pending one.
            if (myFlashStreamWriter != null)
                myFlashStreamWriter.WriteLine(file + "\t"
                                  + myPrevCoord.X + ";" + myPrevCoord.Y + "\t"
                                  + myCurrCoord.X + ";" + myCurrCoord.Y + "\t"
                                  + (myForcedComment != null ? myForcedComment : myCommentForNextScreenshot) + "\t"
                                  + myCommentPosition);

            myCommentForNextScreenshot = null;
            myCommentPosition = "";
            myPrevCoord = myCurrCoord;

            if (myFlashStreamWriter != null)
                myFlashStreamWriter.Flush();
        }

        /// <summary>
        /// Captures the whole desktop area reported by the application into a 32-bit ARGB bitmap
        /// saved as PNG. A failed capture is logged and writes no file, and an empty name saves to
        /// "screenshot.png" in the working directory.
        /// </summary>
        public void SaveScreenshot(Form form, string file)
        {
            Desktop desktop = App.Desktop;
            int y = desktop.Top;
            int x = desktop.Left;
            int sy = desktop.Height;
            int sx = desktop.Width;

            Size size = new Size(sx, sy);
            using (System.Drawing.Bitmap screenCaptureBitmap = new System.Drawing.Bitmap(sx, sy,
                System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            using (System.Drawing.Graphics screenCaptureGraphics = System.Drawing.Graphics.FromImage(screenCaptureBitmap))
            {
                try
                {
                    screenCaptureGraphics.CopyFromScreen(x, y, 0, 0, size, System.Drawing.CopyPixelOperation.SourceCopy);
                }
                catch (Exception e)
                {
                    DebugLog("Can't make screenshot.\n" + e.ToString());
                    return;
                }

                if (IsEmpty(file)) file = "screenshot.png";
                screenCaptureBitmap.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            }
        }

        public bool Execute(BXTestScriptScreenshot cmd)
        {
            try
            {
                if (ExecuteProcessSkip(cmd))
                {

                    CommandExecutionStarted(cmd);

                    Form form = App.GetForm(cmd.FormType, cmd.Instance);
                    SaveScreenshot(form, cmd.File);

                    CommandExecutionCompleted(cmd);
                }
                return true;
            }
            catch (Exception ex)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, ex);
            }
        }

        /// <summary>
        /// Each key is replaced twice: first in its "$"-prefixed form, then bare when it is a name in
        /// braces, so a plain name in ordinary text stays. The prefixed form must go first so that
        /// "${X}" is replaced as a whole and no stray "$" is left behind.
        /// Keys are applied in dictionary order, so a value that itself contains another key may or
        /// may not be expanded.
        /// </summary>
        public static string SubstituteVariable(string text, Dictionary<string, string> variables)
        {
            // Null and empty text come back unchanged. With {Total} = "42", both "${Total}" and
            // "{Total}" become "42"; when {Total} holds a no-data marker, both become empty.
            if (string.IsNullOrEmpty(text)) return text;

            foreach (KeyValuePair<string, string> item in variables)
            {
                if (item.Value == NO_DATA || item.Value == NO_RECORD)
                {
                    text = text
                        .Replace("$" + item.Key, string.Empty);
                    if (item.Key.StartsWith("{") && item.Key.EndsWith("}")) text = text.Replace(item.Key, string.Empty);
                }
                else
                {
                    text = text
                        .Replace("$" + item.Key, item.Value);
                    if (item.Key.StartsWith("{") && item.Key.EndsWith("}")) text = text.Replace(item.Key, item.Value);
                }
            }
            return text;
        }

        /// <summary>
        /// Uses this executor's variables.
        /// </summary>
        public string SubstituteVariable(string text)
        {
            return SubstituteVariable(text, myVariables);
        }

        /// <summary>
        /// Looks the name up exactly as stored, without the '$' stripping SetVariable does, so it
        /// must be the braced form such as "{Total}"; an unknown name is a script error.
        /// </summary>
        public static string GetVariable(string name, Dictionary<string, string> variables)
        {
            string res = null;
            if (variables.TryGetValue(name, out res))
            {
                return res;
            }
            else
            {
                throw new ScriptErrorException(string.Format("Invalid variable name {0}", name));
            }
        }

        public string GetVariable(string name)
        {
            return GetVariable(name, myVariables);
        }

        /// <summary>
        /// Types text into the client. With ToWinForm the text goes to SendKeys as it is; otherwise
        /// it is split at braces, known key names become SendKeys codes, and other pieces are
        /// translated and may be replaced by a variable of the same name.
        /// </summary>
        public bool Execute(BXTestScriptSendText cmd)
        {
            try
            {
                if (ExecuteProcessSkip(cmd))
                {
                    CommandExecutionStarted(cmd);

                    // Variables are replaced before splitting, e.g. "{Qty}{TAB}" with {Qty} = 5
                    // becomes "5{TAB}", which is sent as "5" and then the Tab key.
                    cmd.Text = this.SubstituteVariable(cmd.Text);
                    cmd.Text = EvaluateValueExpression(cmd.Text);

                    // if the attribute ToWinForm is set to true we call SendKeys.SendWait directly.
                    if (cmd.ToWinFormSpecified && cmd.ToWinForm)
                    {
                        // SendKeys.Flush processes pending messages before and after the text is
                        // sent.
                        SendKeys.Flush();
                        SendKeys.SendWait(cmd.Text);
                        SendKeys.Flush();
                    }
                    else
                    {
                        string sendtext = "";

                        // We split the text into pieces. Anything in between brackets should be passed on to the form as is.
                        // {Tab} becomes a Tab in the field, but TAB becomes translated into the language and inserted into the field
                        // When a text is set [{Enter} is also in it] the next screenshot will be much more helpful to understand the writing logic
                        // Commands must be CAPITAL otherwise they will be translated.

                        string[] splittxt = cmd.Text.Split(new char[] { '{', '}' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string splittext in splittxt)
                        {
                            string writetext = splittext;

                            if (!IsEmpty(splittext))
                            {
                                switch (splittext)
                                {
                                    //Get around conversion between compound key bindings, e.g. control and tab
                                    case "^TAB":
                                        writetext = "^{TAB}";
                                        break;

                                    // that would be to play it safe concerning database layout and for backwards compatibility
                                    case "TAB":
                                    case "HOME":
                                    case "END":
                                    case "DOWN":
                                    case "UP":
                                    case "ESC":
                                    case "ENTER":
                                    case "RIGHT":
                                    case "LEFT":
                                    case "DELETE":
                                    case "DEL":
                                    case "BACKSPACE":
                                    case "BS":
                                    case "BKSP":
                                        writetext = "{" + splittext + "}";
                                        break;
                                    default:
                                        writetext = this.LanguageDictionary.LanguageTransform(writetext);
                                        // A piece that names a variable, e.g. "Qty" with {Qty}
                                        // defined, is replaced by its value; otherwise the added
                                        // "${" and "}" are stripped again and the piece is sent as
                                        // text. Every '$', '{' and '}' is removed here, so these
                                        // characters cannot be typed on this path.
                                        writetext = this.SubstituteVariable("${" + writetext + "}");
                                        writetext = writetext.Replace("$", "").Replace("{", "").Replace("}", "");
                                        break;
                                }
                                if (!writetext.Contains("$"))
                                {
                                    App.SendText(writetext);
                                }

                                sendtext += writetext;
                                DebugLog("Sending Text [" + writetext + "]", "Execute(BXTestScriptSendText)");
                            }
                        }
                        // The caption lists everything sent, for the frame taken below.
                        this.myCommentForNextScreenshot = "*SENDTEXT*" + sendtext;
                    }

                    AutoSaveScreenshotIfEnabled();

                    CommandExecutionCompleted(cmd);
                }

                return true;
            }
            catch (Exception ex)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, ex);
            }
        }

        /// <summary>
        /// Clicks a form item, a matrix cell or column, a grid column, or the form itself, and can
        /// use a real mouse click instead. The frame is taken before the click and shows the
        /// pointer on the target.
        /// </summary>
        public bool Execute(BXTestScriptClickField cmd)
        {
            try
            {
                if (ExecuteProcessSkip(cmd))
                {

                    CommandExecutionStarted(cmd);
                    TXTestCommandContext tcc = new TXTestCommandContext(App, cmd.FormType, cmd.Instance, cmd.ItemID, cmd.Column, cmd.Row, cmd.RowSpecified, null, CurrentRows, myVariables);
                    myPrevCoord = myCurrCoord;
                    if (tcc.Item != null)
                    {
                        // The movie pointer target is moved only when the context resolved an
                        // item.
                        myCurrCoord = CalculateCurrentCoord(tcc);
                    }
                    AutoSaveScreenshotIfEnabled();

                    // if the attribute WindowsClick is set to true we send a mouseclick directly.
                    if (cmd.WindowsClickSpecified && cmd.WindowsClick)
                    {
                        Desktop desktop = App.Desktop;
                        // Screen point for the real click is the desktop, form and item offsets
                        // plus fixed corrections: desktop at (0,0), form at (100,50) and item at
                        // (20,30) give (100+20+40-15, 50+30+115) = (145, 195).
                        int iCoordX = desktop.Left + tcc.Item.Left + tcc.Form.Left + COORDCORRECTIONX - 15;
                        int iCoordY = desktop.Top + tcc.Item.Top + tcc.Form.Top + COORDCORRECTIONY;
                        SetCursorPos(iCoordX, iCoordY);
                        mouse_event((uint)(MouseEventFlags.LEFTDOWN), 0, 0, 0, 0);
                        mouse_event((uint)(MouseEventFlags.LEFTUP), 0, 0, 0, 0);
                    }
                    else
                    {
                        // any exception generated in TryGetItemOrMatrixCell will be thrown here
                        if (tcc.Exception != null)
                        {
                            throw tcc.Exception;
                        }
                        BoCellClickType ct = default(BoCellClickType);
                        // Without ClickType the default value of the click type enum is used.
                        ct = SetClickType(cmd, ct);

                        if (!IsEmpty(cmd.CondValue))
                        {
                            cmd.CondValue = this.SubstituteVariable(cmd.CondValue);
                            cmd.CondValue = EvaluateValueExpression(cmd.CondValue);
                            cmd.CondValue = LanguageDictionary.LanguageTransform(cmd.CondValue);
                        }

                        // The order matters: a matrix cell goes before its column, then a grid
                        // column, then a plain item, and with no item ID the form itself is
                        // selected.
                        if (tcc.MatrixCell != null)
                        {
                            ClickMatrixCell(cmd, tcc, ct);
                        }
                        else if (tcc.MatrixColumn != null)
                        {
                            ClickMatrixColumn(cmd, tcc, ct);
                        }
                        else if (tcc.GridColumn != null)
                        {
                            ClickGridColumnOrRow(cmd, tcc, ct);
                        }
                        else
                        {
                            if (tcc.Item == null)
                            {
                                // Empty ItemID
                                tcc.Form.Select();
                            }
                            else
                            {
                                ClickItem(cmd, tcc, ct);
                            }
                        }
                    }
                    // Message Box handling
                    if (string.Compare(tcc.ItemID, "BXPBTNT", true) == 0)
                    {
                        try
                        {
                            Item messageitem = tcc.FormItems.Item("BXPEDTTE");
                            EditText messageEdit = messageitem.Specific as EditText;
                            string msg = messageEdit.Value;
                            if (!string.IsNullOrEmpty(msg))
                                throw new CheckpointFailureException(msg);
                        }
                        catch (Exception e) when (!(e is CheckpointFailureException))
                        {
                        }
                    }

                    // Records the form for cascade positioning before the command completes.
                    SetFormsForAutoFormPosition(tcc);
                    CommandExecutionCompleted(cmd);
                }

                return true;

            }
            catch (Exception ex)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, ex);
            }
        }

        /// <summary>
        /// Combo boxes require SelectValue and are selected by the translated value first and by
        /// the untranslated value second; other items get a plain click of the chosen type.
        /// </summary>
        private void ClickItem(BXTestScriptClickField cmd, TXTestCommandContext tcc, BoCellClickType ct)
        {
            if (tcc.Item.Type == BoFormItemTypes.it_COMBO_BOX)
            {
                if (cmd.SelectValue == null)
                {
                    throw new ScriptErrorException(string.Format("Clicking a combobox {0} on form {1} requires a SelectValue attribute defined", cmd.ItemID, cmd.FormType));
                }
                else
                {
                    string val = this.SubstituteVariable(cmd.SelectValue);
                    ComboBox cb = (ComboBox)tcc.ItemSpecific;

                    // convert column translations to SAP Language
                    string selectValue = LanguageDictionary.LanguageTransform(val);

                    try
                    {
                        cb.Select(selectValue);
                    }
                    catch
                    {
                        try
                        {
                            cb.Select(val);
                        }
                        catch (Exception e)
                        {
                            throw new ScriptErrorException(e.Message + ": Cannot set value " + selectValue + "(" + cmd.SelectValue + ") for " + cmd);
                        }
                    }
                }
            }
            else
            {
                tcc.Item.Click(ct);
            }
        }

        /// <summary>
        /// Without a row the column title is clicked. With a row, every row of the column from 1 to
        /// RowCount is clicked in turn with the modifier given by Modifier, and a failing row stops
        /// the loop unless IgnoreError is true.
        /// </summary>
        private void ClickMatrixColumn(BXTestScriptClickField cmd, TXTestCommandContext tcc, BoCellClickType ct)
        {
            if (!cmd.RowSpecified)
            {
                tcc.MatrixColumn.TitleObject.Click(ct);
            }
            else
            {
                int rowCount = tcc.Matrix.RowCount;
                Cells cells = tcc.MatrixColumn.Cells;
                for (int i = 1; i <= rowCount; i++)
                {
                    try
                    {
                        int modifier = getClickModifier(cmd);
                        if (!string.IsNullOrEmpty(cmd.Modifier))
                        {
                            if (!int.TryParse(cmd.Modifier, out modifier))
                            {
                                switch (cmd.Modifier.ToLower())
                                {
                                    case "ctrl":
                                        modifier = 4096;
                                        break;
                                    case "alt":
                                        modifier = 2048;
                                        break;
                                    case "shift":
                                        modifier = 512;
                                        break;
                                    default:
                                        modifier = 0;
                                        break;
                                }
                            }
                        }
                        cells.Item(i).Click(ct, modifier);
                    }
                    catch (Exception e)
                    {
                        if (!cmd.IgnoreError)
                        {
                            throw new ScriptErrorException("In matrix row " + i + " " + e.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clicks one matrix cell and remembers its row under "FormType.ItemID" for later commands;
        /// combo cells select the translated SelectValue, and other cells are clicked with the
        /// modifier.
        /// </summary>
        private void ClickMatrixCell(BXTestScriptClickField cmd, TXTestCommandContext tcc, BoCellClickType ct)
        {
            if (tcc.MatrixColumn.Type == BoFormItemTypes.it_COMBO_BOX)
            {
                if (cmd.SelectValue == null)
                {
                    throw new ScriptErrorException(string.Format("Clicking a combobox column {2} of matrix {0} on form {1} requires a SelectValue attribute defined", cmd.ItemID, cmd.FormType, cmd.Column));
                }
                else
                {
                    string val = this.SubstituteVariable(cmd.SelectValue);
                    ComboBox cb = (ComboBox)tcc.MatrixCellSpecific;
                    cb.Select(LanguageDictionary.LanguageTransform(val));
                }
            }
            else
            {
                // if the matrix click modifier is set we take an action to set specific value
                int modifier = getClickModifier(cmd);

                tcc.MatrixCell.Click(ct, modifier);
            }

            CurrentRows[cmd.FormType + "." + cmd.ItemID] = tcc.Row;
        }

        /// <summary>
        /// Maps Modifier text to key flags for cell clicks: a number is used as it is, "ctrl",
        /// "alt" and "shift" give 4096, 2048 and 512 in any case, and anything else or empty gives
        /// 0.
        /// </summary>
        private static int getClickModifier(BXTestScriptClickField cmd)
        {
            int modifier = 0;

            if (string.IsNullOrEmpty(cmd.Modifier))
            {
                return 0;
            }

            // Ideally the test script should use the matrix value modifier with the correct numeric value,
            // or maybe the modifier means something else in matrix.
            if (int.TryParse(cmd.Modifier, out modifier))
                return modifier;

            switch (cmd.Modifier.ToLower())
            {
                case "ctrl":
                    modifier = 4096;
                    break;
                case "alt":
                    modifier = 2048;
                    break;
                case "shift":
                    modifier = 512;
                    break;
                default:
                    modifier = 0;
                    break;
            }

            return modifier;
        }

        /// <summary>
        /// Picks the first click type whose enum name contains ClickType, checking Double, then
        /// Regular, then Linked. "Double" or "Dou" gives ct_Double, "Linked" gives ct_Linked, and
        /// text found in every name, such as "ct_", also gives ct_Double. The match is
        /// case-sensitive, and no match keeps ct.
        /// </summary>
        private static BoCellClickType SetClickType(BXTestScriptClickField cmd, BoCellClickType ct)
        {
            if (!IsEmpty(cmd.ClickType))
            {
                if (BoCellClickType.ct_Double.ToString().Contains(cmd.ClickType))
                {
                    ct = BoCellClickType.ct_Double;
                }
                else if (BoCellClickType.ct_Regular.ToString().Contains(cmd.ClickType))
                {
                    ct = BoCellClickType.ct_Regular;
                }
                else if (BoCellClickType.ct_Linked.ToString().Contains(cmd.ClickType))
                {
                    ct = BoCellClickType.ct_Linked;
                }
            }
            return ct;
        }

        /// <summary>
        /// Checks whether a database query returns rows. foundCount comes from the first row and
        /// can be replaced by a boolean Expression, and ErrorIfFound decides which outcome fails;
        /// without ErrorIfFound no row count fails the command.
        /// </summary>
        public bool Execute(BXTestScriptCheckDBValues cmd, BXTestScript testScript)
        {
            try
            {
                if (ExecuteProcessSkip(cmd))
                {

                    CommandExecutionStarted(cmd);

                    string query = GetQuery(cmd.Query, cmd.QueryHANA);

                    SAPbobsCOM.Recordset oRecordSet = (SAPbobsCOM.Recordset)App.GetSBOBSCompany().GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);

                    this.DebugLog("Executing query: " + query);
                    oRecordSet.DoQuery(query);

                    int foundCount;

                    // Only the first row matters: foundCount is 1 if the query returned any row, else
                    // 0.
                    if (oRecordSet.EoF)
                        foundCount = 0;
                    else
                        foundCount = 1;

                    // substitute variables given from query result
                    if (foundCount == 1 && !IsEmpty(cmd.Expression))
                    {
                        for (int i = 0; i < oRecordSet.Fields.Count; i++)
                        {
                            // Placeholders {1}, {2} and so on take the first row's column values,
                            // so "{1} > 100" with 250 in the first column becomes "250 > 100"; the
                            // command's Expression is rewritten in place.
                            cmd.Expression = cmd.Expression.Replace(string.Format("{{{0}}}", i + 1), ToValueString(oRecordSet.Fields.Item(i).Value));
                        }
                    }

                    // The COM recordset is released as soon as its values are read, before the
                    // expression runs.
                    Marshal.FinalReleaseComObject(oRecordSet);
                    oRecordSet = null;

                    // Ensure no net COM references to the Recordset object are left
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();

                    if (foundCount == 1 && !IsEmpty(cmd.Expression))
                    {
                        object evalue = EvaluateDynamicExpression(cmd.Expression);
                        if (evalue is bool)
                        {
                            foundCount = (bool)evalue ? 1 : 0;
                        }
                        else
                        {
                            throw new CheckpointFailureException(string.Format("Check condition must return boolean"));
                        }
                    }

                    // ErrorIfFound true fails when a row was found; false fails when none was
                    // found.
                    if (cmd.ErrorIfFoundSpecified && cmd.ErrorIfFound && foundCount > 0)
                        throw new CheckpointFailureException(string.Format("The result table has at least one row."));
                    if (cmd.ErrorIfFoundSpecified && !cmd.ErrorIfFound && foundCount == 0)
                        throw new CheckpointFailureException(string.Format("The result table has no row."));

                    CommandExecutionCompleted(cmd);

                }

                return true;
            }
            catch (Exception ex)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, ex);
            }
        }

        /// <summary>
        /// Waits TimeOut milliseconds after variable substitution; zero or a negative value does
        /// not wait, and non-numeric text fails. Sleep never calls CommandExecutionStarted, so it
        /// appears in the log only when it fails.
        /// </summary>
        public bool Execute(BXTestScriptSleep cmd)
        {
            try
            {
                if (ExecuteProcessSkip(cmd))
                {
                    int timeout = 0;
                    if (int.TryParse(this.SubstituteVariable(cmd.TimeOut), out timeout))
                    {
                        if (timeout > 0)
                        {
                            Thread.Sleep(timeout);
                        }
                    }
                    else
                    {
                        throw new CheckpointFailureException(string.Format("timeOut must be an integer"));
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, ex);
            }
        }

        /// <summary>
        /// Evaluates a DynamicExpresso expression with now bound to a TxDate and library to an
        /// ExpressionLibrary. Backticks stand for double quotes so string literals fit inside XML
        /// attributes: `A` becomes "A". Variables and NOW dates are applied first, and evaluation
        /// errors become script errors.
        /// </summary>
        protected object EvaluateDynamicExpression(string expression)
        {
            Interpreter interpreter = new Interpreter();
            interpreter.SetVariable("now", new TxDate());
            interpreter.SetVariable("library", new ExpressionLibrary());

            string val = expression.Replace('`', '"');
            val = this.SubstituteVariable(val);
            val = EvaluateValueExpression(val);

            object evalue = null;
            try
            {
                evalue = interpreter.Eval(val);
            }
            catch (Exception e)
            {
                throw new ScriptErrorException(string.Format("Evaluation error: {0}", e.Message));
            }

            return evalue;
        }

        /// <summary>
        /// Picks and prepares the query for the database type: on HANA a non-empty HANA query is
        /// used as written, otherwise the SQL Server query is converted. Variables and NOW dates
        /// are applied either way, and an empty query comes back unchanged.
        /// </summary>
        protected string GetQuery(string query, string queryHANA)
        {
            // On HANA a script's own HANA query wins over the converted SQL Server query.
            bool ownHANAQuery = BxCoreUtility.DBTYPE_HANA && !IsEmpty(queryHANA);
            string val = ownHANAQuery ? queryHANA : query;

            if (!IsEmpty(val))
            {
                val = this.SubstituteVariable(val);
                val = EvaluateValueExpression(val);

                // convert query into hana ?
                if (BxCoreUtility.DBTYPE_HANA && !ownHANAQuery)
                {
                    val = BxCoreUtility.ConvertSQLToHANAWithoutParameters(val);
                }
            }

            return val;
        }

        /// <summary>
        /// Sets a variable from a query, a value or an expression; the name must be braced, with or
        /// without '$'. A query stores each column C of the first row as "{Name.C}" and the first
        /// column also as "{Name}": "${Order}" with columns DocNum and DocTotal stores
        /// "{Order.DocNum}", "{Order.DocTotal}" and "{Order}". An Expression then replaces "{Name}"
        /// with its result.
        /// </summary>
        public bool Execute(BXTestScriptSetVariable cmd)
        {
            try
            {
                if (ExecuteProcessSkip(cmd))
                {

                    CommandExecutionStarted(cmd);

                    if (IsEmpty(cmd.Name))
                    {
                        throw new CheckpointFailureException(string.Format("No Name defined for Variable."));
                    }
                    else
                    {
                        if ((cmd.Name.StartsWith("${") || cmd.Name.StartsWith("{")) &&
                            cmd.Name.EndsWith("}"))
                        {

                            string query = GetQuery(!IsEmpty(cmd.Query) ? cmd.Query : cmd.SQLSelect, cmd.SQLSelectHANA);

                            if (!IsEmpty(query))
                            {
                                bool noRowFound = false;

                                SAPbobsCOM.Recordset oRecordSet = (SAPbobsCOM.Recordset)App.GetSBOBSCompany().GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);

                                this.DebugLog("Executing query: " + query);
                                oRecordSet.DoQuery(query);

                                // A query without columns stores the no-data marker.
                                if (oRecordSet.Fields.Count == 0)
                                {
                                    SetVariable(cmd.Name, NO_DATA);
                                    if (!IsEmpty(cmd.Expression))
                                    {
                                        SetVariable(QUERY_VARIABLE, NO_DATA);
                                    }
                                }
                                else
                                {
                                    // With no rows, DetectNotFound stores the no-record marker;
                                    // otherwise, unless IgnoreNotFound is true, the command fails
                                    // once the recordset is released.
                                    if (oRecordSet.RecordCount == 0 &&
                                         cmd.DetectNotFoundSpecified && cmd.DetectNotFound)
                                    {
                                        SetVariable(cmd.Name, NO_RECORD);
                                        if (!IsEmpty(cmd.Expression))
                                        {
                                            SetVariable(QUERY_VARIABLE, NO_RECORD);
                                        }
                                    }
                                    else if (oRecordSet.RecordCount == 0 &&
                                        (!cmd.IgnoreNotFoundSpecified ||
                                         cmd.IgnoreNotFoundSpecified && !cmd.IgnoreNotFound))
                                    {
                                        noRowFound = true;
                                    }
                                    else
                                    {
                                        // The name is split before its last character so the
                                        // column name goes inside the braces.
                                        string cmdName = cmd.Name.Substring(0, cmd.Name.Length - 1);
                                        string cmdNameEnd = cmd.Name.Substring(cmd.Name.Length - 1);

                                        // Counting down leaves the first column for last, where it
                                        // also becomes the main variable and {Query}.
                                        for (int i = oRecordSet.Fields.Count - 1; i >= 0; i--)
                                        {
                                            string val = ToValueString(oRecordSet.Fields.Item(i).Value);
                                            string name = oRecordSet.Fields.Item(i).Name.ToString();
                                            SetVariable(cmdName + "." + name + cmdNameEnd, val);

                                            if (!IsEmpty(cmd.Expression))
                                            {
                                                cmd.Expression = cmd.Expression.Replace(string.Format("{{{0}}}", i + 1), val);
                                            }

                                            if (i == 0)
                                            {
                                                SetVariable(cmd.Name, val);

                                                if (!IsEmpty(cmd.Expression))
                                                {
                                                    SetVariable(QUERY_VARIABLE, val);
                                                }
                                            }
                                        }
                                    }
                                }

                                Marshal.FinalReleaseComObject(oRecordSet);
                                oRecordSet = null;

                                // Ensure no net COM references to the Recordset object are left
                                GC.Collect();
                                GC.WaitForPendingFinalizers();
                                GC.Collect();

                                if (noRowFound)
                                {
                                    throw new CheckpointFailureException(string.Format("Query found no row."));
                                }
                            }
                            else if (!IsEmpty(cmd.Value))
                            {
                                // value can contain variable from other variables beware of evaluation order
                                cmd.Value = this.SubstituteVariable(cmd.Value);
                                cmd.Value = EvaluateValueExpression(cmd.Value);
                                SetVariable(cmd.Name, cmd.Value);

                                if (!IsEmpty(cmd.Expression))
                                {
                                    // special handling
                                    SetVariable(VALUE_VARIABLE, cmd.Value);
                                }
                            }
                            else if (IsEmpty(cmd.Expression))
                            {
                                // With no query, value or expression there is nothing to set; with
                                // only an Expression, it is evaluated below.
                                throw new CheckpointFailureException(string.Format("No Query(SQLSelect), Value or Expression defined for Variable."));
                            }

                            if (!IsEmpty(cmd.Expression))
                            {
                                object evalue = EvaluateDynamicExpression(cmd.Expression);

                                SetVariable(cmd.Name, ToValueString(evalue));
                            }
                        }
                        else
                        {
                            throw new CheckpointFailureException(string.Format("Variable Name must start with '{{' or '${{' and end with '}}': {0}", cmd.Name));
                        }
                    }
                    CommandExecutionCompleted(cmd);
                }

                return true;
            }
            catch (Exception ex)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, ex);
            }
        }

        /// <summary>
        /// Finds matrix or grid rows that satisfy the locator, starting after Row when given, and
        /// remembers the found row for later commands. Without Count, the first match ends the
        /// search and no match fails. With Count above 1, every row is scanned and the number of
        /// matches must equal Count.
        /// </summary>
        public bool Execute(BXTestScriptLocateRow cmd)
        {
            try
            {
                if (ExecuteProcessSkip(cmd))
                {
                    CommandExecutionStarted(cmd);

                    TXTestCommandContext tcc = new TXTestCommandContext(App, cmd.FormType, cmd.Instance, cmd.ItemID, cmd.Column, cmd.Row, cmd.RowSpecified, null, CurrentRows, myVariables);

                    // any exception generated in TryGetItemOrMatrixCell will be thrown here
                    if (tcc.Exception != null)
                    {
                        throw tcc.Exception;
                    }

                    // The locator holds the command's search conditions; when it is empty no
                    // search runs and the command succeeds.
                    RowLocator locator = new RowLocator(cmd, this);

                    if (!locator.IsEmpty)
                    {
                        int i = 1;
                        // Rows are 1-based here, so Row 3 starts the search at row 4.
                        if (cmd.RowSpecified)
                            i = tcc.Row + 1;

                        int count = 0;

                        if (tcc.Matrix != null)
                        {
                            int rowCount = tcc.Matrix.RowCount;

                            if (!cmd.SearchAscendingSpecified || cmd.SearchAscending)
                            { // default is ascending search order - new feature
                                for (; i <= rowCount; i++)
                                {
                                    if (GetLocateRowForMatrixOrGridAscendingIteratorCoreResult(cmd, tcc, locator, ref count, i, false))
                                        break;
                                }
                            }
                            else
                            { // descending search order - new feature
                                // A descending search runs from the last row down to the start
                                // row.
                                for (int row = rowCount; row >= i; row--)
                                {
                                    if (GetLocateRowForMatrixOrGridAscendingIteratorCoreResult(cmd, tcc, locator, ref count, row, false))
                                        break;
                                }
                            }

                            // With Count 1 the search still stops at the first match, so extra
                            // matches are not counted; with Count 0 any match fails.
                            if (cmd.CountSpecified && cmd.Count != count)
                            {
                                throw new CheckpointFailureException("More or less rows have been found than the specified count for " + locator.ConditionAsString + " " + tcc);
                            }
                        }
                        else if (tcc.Grid != null)
                        {
                            // Grids are searched with 0-based indexes, but found rows are stored
                            // 1-based.
                            i--; //Grids are indexed from zero
                            int rowCount = tcc.Grid.Rows.Count;

                            if (!cmd.SearchAscendingSpecified || cmd.SearchAscending)
                            {
                                for (; i < rowCount; i++)
                                {
                                    if (GetLocateRowForMatrixOrGridAscendingIteratorCoreResult(cmd, tcc, locator, ref count, i, true))
                                        break;
                                }
                            }
                            else
                            {
                                for (int row = rowCount - 1; row >= i; row--)
                                {
                                    if (GetLocateRowForMatrixOrGridAscendingIteratorCoreResult(cmd, tcc, locator, ref count, row, true))
                                        break;
                                }
                            }

                            if (cmd.CountSpecified && cmd.Count != count)
                            {
                                throw new CheckpointFailureException("More or less rows have been found then the specified count for " + locator.ConditionAsString + " " + tcc);
                            }

                        }
                        else
                        {
                            throw new ScriptErrorException("A valid matrix/grid column should be defined for a LocateRow command. " + tcc);
                        }

                        // Without Count at least one match is required.
                        if (!cmd.CountSpecified && count <= 0)
                        {
                            throw new CheckpointFailureException("No row found for " + locator.ConditionAsString + " " + tcc);
                        }
                    }
                    SetFormsForAutoFormPosition(tcc);

                    CommandExecutionCompleted(cmd);
                }

                return true;
            }
            catch (Exception ex)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, ex);
            }
        }

        /// <summary>
        /// Tests one row; on a match it stores the row 1-based in the context and in CurrentRows
        /// and counts it. It returns true to stop the search on a match, unless Count is specified
        /// and greater than 1.
        /// </summary>
        private bool GetLocateRowForMatrixOrGridAscendingIteratorCoreResult(BXTestScriptLocateRow cmd, TXTestCommandContext tcc, RowLocator locator, ref int count, int i, bool isGrid)
        {
            bool res = false;
            bool match = false;

            if (isGrid)
                match = locator.Matches(tcc.Grid, i, this);
            else
                match = locator.Matches(tcc.Matrix, i, this);

            if (match)
            {

                tcc.Row = isGrid ? i + 1 : i;
                CurrentRows[tcc.QualifiedItemID] = tcc.Row;
                count++;

                if (!(cmd.CountSpecified && cmd.Count > 1))
                    res = true;
            }
            return res;
        }

        /// <summary>
        /// Formats a value the same way ToString does, e.g. 12.5 as "12.500000" and true as "Y".
        /// </summary>
        public string ToValueString(object v)
        {
            return ToString(v);
        }

        /// <summary>
        /// Stores a variable under its name without '$', so "${X}" and "{X}" are one variable, and
        /// stores a null value as empty; an existing value is replaced.
        /// </summary>
        protected void SetVariable(string variable, string value)
        {
            // add "$"? : just in case a variable starts with ${ instead of {
            variable = variable.Replace("$", "");

            // NOT NULL FIELDS need to have a value to work with, else it will be null and ill fail in expression libraries
            if (value == null)
                value = string.Empty;

            myVariables[variable] = value;
            DebugLog(string.Format("Variable {0} set to {1}", variable, value));
        }

        /// <summary>
        /// Returns the message board form with the given UID and creates it when absent. Only a
        /// form created here gets the long text data source and the button, both named after
        /// typeID; when creation fails, the form is looked up once more.
        /// </summary>
        protected Form CreateMessageBoardForm(string typeID, string formUID)
        {
            Form oMessageBoardForm = null;
            try
            {
                oMessageBoardForm = App.Forms.Item(formUID);
            }
            catch
            {
            }
            if (oMessageBoardForm == null)
            {
                FormCreationParams oFCP = (FormCreationParams)App.SboApplication.CreateObject(BoCreatableObjectType.cot_FormCreationParams);
                oFCP.BorderStyle = BoFormBorderStyle.fbs_Fixed;
                oFCP.FormType = typeID;
                oFCP.UniqueID = formUID;

                bool addFlag = false;
                try
                {
                    oMessageBoardForm = App.Forms.AddEx(oFCP);
                    addFlag = true;
                }
                catch
                {
                    try
                    {
                        oMessageBoardForm = App.Forms.Item(formUID);
                    }
                    catch
                    {
                        throw new Exception("Weird behavior from SBO API. " + formUID + " not found and still cannot be created");
                    }
                }
                if (addFlag)
                {
                    oMessageBoardForm.DataSources.UserDataSources.Add(typeID, BoDataType.dt_LONG_TEXT, 65000);
                    oMessageBoardForm.Items.Add(typeID, BoFormItemTypes.it_BUTTON);
                    oMessageBoardForm.Title = "MessageBoard";
                }
            }
            return oMessageBoardForm;
        }

        /// <summary>
        /// Sends a message board message. Code, Source, Destination and Data are required, and
        /// Description defaults to Code. Data "k1=v1;k2=v2" becomes one Data element per pair; the
        /// XML text goes into the form's data source, and then the form's button is clicked.
        /// </summary>
        public bool Execute(BXTestScriptMessageBoardSend cmd)
        {
            try
            {
                if (ExecuteProcessSkip(cmd))
                {
                    CommandExecutionStarted(cmd);

                    if (BxCoreUtility.IsEmpty(cmd.Code))
                        throw new ScriptErrorException("Missing parameter for MessageBoardSend: Code");
                    if (BxCoreUtility.IsEmpty(cmd.Source))
                        throw new ScriptErrorException("Missing parameter for MessageBoardSend: Source");
                    if (BxCoreUtility.IsEmpty(cmd.Destination))
                        throw new ScriptErrorException("Missing parameter for MessageBoardSend: Destination");
                    if (BxCoreUtility.IsEmpty(cmd.Data))
                        throw new ScriptErrorException("Missing parameter for MessageBoardSend: Data");

                    if (BxCoreUtility.IsEmpty(cmd.Description))
                        cmd.Description = cmd.Code;

                    cmd.Data = this.SubstituteVariable(cmd.Data);
                    cmd.Data = EvaluateValueExpression(cmd.Data);

                    //Code Description Destination Source Data/Key/Value

                    string createMessage = "<?xml version=\"1.0\" encoding=\"utf-16\"?>" + Environment.NewLine;
                    createMessage += "<BXBoardMessage xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" + Environment.NewLine;
                    createMessage += "<Code>" + cmd.Code + "</Code>" + Environment.NewLine;
                    createMessage += "<Description>" + cmd.Description + "</Description>" + Environment.NewLine;
                    createMessage += "<Destination>" + cmd.Destination + "</Destination>" + Environment.NewLine;
                    createMessage += "<Source>" + cmd.Source + "</Source>" + Environment.NewLine;

                    string[] keyValueList = cmd.Data.Split(';');
                    foreach (var line in keyValueList)
                    {
                        // Only the first '=' splits, so "url=a=b" keeps "a=b"; an empty segment,
                        // e.g. from a trailing ';', fails the format check. Keys and values go
                        // into the XML text as given.
                        string[] keyValue = line.Split(new char[] { '=' }, 2);
                        if (keyValue.Length != 2)
                            throw new ScriptErrorException("MessageBoardSend: Data is wrongly formatted");
                        string key = keyValue[0];
                        string value = keyValue[1];

                        createMessage += "<Data Key=\"" + key + "\"><Value>" + value + "</Value></Data>";
                    }
                    createMessage += Environment.NewLine;
                    createMessage += "</BXBoardMessage>" + Environment.NewLine;

                    // One code names the form type, the data source and the button; the form UID
                    // adds "1".
                    const string mbCode = "BXSMSGBRD";
                    const string messageFormUID = mbCode + "1";

                    Form oMessageBoardForm = CreateMessageBoardForm(mbCode, messageFormUID);
                    if (oMessageBoardForm == null)
                        throw new ScriptErrorException("MessageBoard form not found for uid=" + messageFormUID);

                    UserDataSource oMessageBoardText = null;
                    if (oMessageBoardForm.DataSources.UserDataSources.Count > 0)
                    {
                        oMessageBoardText = oMessageBoardForm.DataSources.UserDataSources.Item(mbCode);
                    }
                    if (oMessageBoardText == null)
                        throw new ScriptErrorException("MessageBoard UDS not found for uid=" + mbCode + " in form " + messageFormUID);

                    Item oItemSender = null;
                    oItemSender = oMessageBoardForm.Items.Item(mbCode);
                    if (oItemSender == null)
                        throw new ScriptErrorException("MessageBoard button not found for uid=" + mbCode + " in form " + messageFormUID);

                    oMessageBoardText.ValueEx = createMessage;
                    oItemSender.Click();

                    CommandExecutionCompleted(cmd);
                }

                return true;
            }
            catch (CheckpointFailureException ex)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, ex);
            }
            catch (Exception ex)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, ex);
            }
        }

        /// <summary>
        /// Reads a field, matrix cell or grid cell into the command's variable, through Expression
        /// with {Field} set when one is given; a missing value fails unless IgnoreError is true.
        /// </summary>
        public bool Execute(BXTestScriptGetFieldValue cmd)
        {
            try
            {
                if (ExecuteProcessSkip(cmd))
                {

                    CommandExecutionStarted(cmd);
                    // The context gets the command's location together with CurrentRows and the
                    // variables.
                    TXTestCommandContext tcc = new TXTestCommandContext(App, cmd.FormType, cmd.Instance, cmd.ItemID, cmd.Column, cmd.Row, cmd.RowSpecified, null, CurrentRows, myVariables);

                    // any exception generated in TryGetItemOrMatrixCell will be thrown here
                    if (tcc.Exception != null)
                    {
                        throw tcc.Exception;
                    }

                    string val = null;
                    if (tcc.MatrixCell != null)
                    {
                        val = GetValue(tcc.MatrixCellSpecific, tcc.MatrixColumn.Type);
                    }
                    else if (tcc.GridDataCell != null)
                    {
                        val = ToValueString(tcc.GridDataCell.Value);
                    }
                    else
                    {
                        val = GetValue(tcc.ItemSpecific, tcc.Item.Type);
                    }

                    if (val != null)
                    {
                        if (!IsEmpty(cmd.Expression))
                        {
                            SetVariable(FIELD_VARIABLE, val);
                            object evalue = EvaluateDynamicExpression(cmd.Expression);

                            SetVariable(cmd.Variable, ToValueString(evalue));
                        }
                        else
                        {
                            SetVariable(cmd.Variable, val);
                        }
                    }
                    else
                    {
                        if (!cmd.IgnoreError) throw new ScriptErrorException("No value found. " + tcc);
                    }

                    SetFormsForAutoFormPosition(tcc);
                    CommandExecutionCompleted(cmd);
                }

                return true;
            }
            catch (CheckpointFailureException ex)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, ex);
            }
            catch (Exception ex)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, ex);
            }
        }

        /// <summary>
        /// Records a caption for the next movie frame unless Display is false; the text is
        /// translated, variables are applied, and the position defaults to Center. The text is
        /// always written to debug output.
        /// </summary>
        public bool Execute(BXTestScriptComment cmd)
        {
            try
            {
                if (ExecuteProcessSkip(cmd))
                {
                    CommandExecutionStarted(cmd);

                    if (!cmd.DisplaySpecified || cmd.DisplaySpecified && cmd.Display)
                    {
                        this.myCommentForNextScreenshot = this.LanguageDictionary.LanguageTransform(cmd.Text);
                        this.myCommentForNextScreenshot = this.SubstituteVariable(myCommentForNextScreenshot);
                        this.myCommentPosition = cmd.PositionSpecified ? cmd.Position.ToString() : "Center";
                        AutoSaveScreenshotIfEnabled();
                    }
                    DebugLog("Comment: " + cmd.Text + ", " + cmd.Position + ", " + cmd.Display);

                    CommandExecutionCompleted(cmd);
                }

                return true;
            }
            catch (Exception ex)
            {
                return CommandExecutionExceptioned(false, cmd, ex);
            }
        }

        /// <summary>
        /// Integer power by repeated multiplication; a y of zero or less gives 1, and Power(10, 6)
        /// is 1000000.
        /// </summary>
        private long Power(long x, long y)
        {
            long result = 1;
            for (int i = 0; i < y; i++)
            {
                result *= x;
            }
            return result;
        }

        /// <summary>
        /// Normalises text for comparison by type: Integer and Decimal to six decimals with '.',
        /// Date to yyyyMMdd, Time without colons, and String unchanged. Text that does not parse
        /// comes back as it was given.
        /// </summary>
        public string GetStringFromTypedValue(VariableType type, string value, string format)
        {
            switch (type)
            {
                case VariableType.Integer:
                    value = BxCoreUtility.CleanNumber(value, true);
                    int intValue;
                    if (int.TryParse(value, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out intValue))
                    {
                        // Integers get the same six-decimal form as decimals, so "42" becomes
                        // "42.000000" and compares equal to a decimal 42.
                        return intValue.ToString(NFI) + ".000000";
                    }
                    return value;
                case VariableType.Decimal:
                    value = BxCoreUtility.CleanNumber(value, true);
                    decimal decimalValue;
                    if (decimal.TryParse(value, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out decimalValue))
                    {
                        // Zero has its own branch and gives "0.000000".
                        if (decimalValue != 0)
                        {
                            // The decimal is scaled by 10^6 and then truncated to long, so the
                            // text always has six decimals. For example 12.5 becomes 12500000 and
                            // then "12.500000", and 1.23456789 becomes "1.234567" because the
                            // extra digits are cut off rather than rounded. At least seven digits
                            // are written, so 0.05 becomes "0050000" and then "0.050000".
                            decimalValue = decimalValue * Power(10, 6);
                            // Negative values keep their sign: -12.5 gives "-12500000" and then
                            // "-12.500000". Values whose scaled size exceeds the long range, about
                            // 9.2 trillion before scaling, throw from the cast.
                            string stringValue = ((long)decimalValue).ToString("D7");
                            return stringValue.Insert(stringValue.Length - 6, ".");
                        }
                        else
                        {
                            return "0.000000";
                        }
                    }
                    return value;
                case VariableType.String:
                    return value;
                case VariableType.Date:
                    if (!IsEmpty(format))
                    {
                        DateTime datetimeValue;
                        // An explicit Format is tried first, e.g. "dd.MM.yyyy" reads day-first
                        // text and turns it into yyyyMMdd.
                        if (DateTime.TryParseExact(value, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out datetimeValue))
                        {
                            return ToString(datetimeValue);
                        }
                    }
                    {
                        // lets try to evaluate the default date format..
                        DateTime datetimeValue;
                        // Otherwise text already in yyyyMMdd is parsed and written back; anything
                        // else, empty text included, comes back unchanged.
                        if (DateTime.TryParseExact(value, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out datetimeValue))
                        {
                            value = ToString(datetimeValue);
                        }
                    }
                    return value;
                case VariableType.Time:
                    // E.g. "10:30" becomes "1030".
                    return value.Replace(":", "");
                default:
                    return value;
            }
        }

        /// <summary>
        /// Throws a checkpoint failure when field (the value read) fails the operator against value
        /// (the expected value); the other strings only go into messages. When both sides parse as
        /// numbers after CleanNumber, they are compared with a tolerance of 0.001; otherwise they
        /// are compared as text, culture-aware and ignoring case.
        /// </summary>
        private void FieldValidation(FieldValidationOperators validationOperator, string field, string value, string typeValue, string evalValue, string subValue, string cmdValue, string validationCondition, TXTestCommandContext tcc, string name)
        {
            string componentName = tcc != null ? tcc.ToString() : name;

            decimal fieldValue1, fieldValue2 = 0;
            bool bothAreDecimals = decimal.TryParse(BxCoreUtility.CleanNumber(field, false), System.Globalization.NumberStyles.Number, System.Globalization.NumberFormatInfo.InvariantInfo, out fieldValue1)
                && decimal.TryParse(BxCoreUtility.CleanNumber(value, false), System.Globalization.NumberStyles.Number, System.Globalization.NumberFormatInfo.InvariantInfo, out fieldValue2);

            switch (validationOperator)
            {
                case FieldValidationOperators.Negative:
                    if (bothAreDecimals)
                    {
                        // Negative passes when the numbers sum to within 0.001, e.g. 5 and -5; as
                        // text, one side must be the other with a leading '-'.
                        if (Math.Abs(fieldValue1 + fieldValue2) > new decimal(0.001))
                            throw new CheckpointFailureException(
                                "Value found '" + field + "' is not the negative of '" + value +
                                "' (" + typeValue + "," + evalValue + "," + subValue + "," + cmdValue + ") for " + componentName);
                    }
                    else
                    {
                        if ((field != "-" + value) && ("-" + field != value)) //can't be both empty!
                            throw new CheckpointFailureException(
                                "Value found '" + field + "' is not the negative of '" + value +
                                "' (" + typeValue + "," + evalValue + "," + subValue + "," + cmdValue + ") for " + componentName);
                    }
                    break;
                case FieldValidationOperators.Different:
                    if (bothAreDecimals)
                    {
                        // Different fails when the numbers lie within 0.001 of each other.
                        if (Math.Abs(fieldValue1 - fieldValue2) <= new decimal(0.001))
                            throw new CheckpointFailureException(
                             "Value found '" + field + "' is same as '" + value +
                             "' (" + typeValue + "," + evalValue + "," + subValue + "," + cmdValue + ") for " + componentName);
                    }
                    else
                    {
                        if (string.Compare(field, value, true, CultureInfo.InvariantCulture) == 0)
                            throw new CheckpointFailureException(
                             "Value found '" + field + "' is same as '" + value +
                             "' (" + typeValue + "," + evalValue + "," + subValue + "," + cmdValue + ") for " + componentName);
                    }
                    break;
                case FieldValidationOperators.Greater:
                    if (bothAreDecimals)
                    {
                        // Greater needs the field to exceed the expected value by more than 0.001:
                        // 1.002 against 1 passes, while 1.0005 fails.
                        if (fieldValue1 - fieldValue2 <= new decimal(0.001))
                            throw new CheckpointFailureException(
                             "Value found '" + field + "' is not greater than '" + value +
                             "' (" + typeValue + "," + evalValue + "," + subValue + "," + cmdValue + ") for " + componentName);
                    }
                    else
                    {
                        if (string.Compare(field, value, true, CultureInfo.InvariantCulture) <= 0)
                            throw new CheckpointFailureException(
                             "Value found '" + field + "' is not greater than '" + value +
                             "' (" + typeValue + "," + evalValue + "," + subValue + "," + cmdValue + ") for " + componentName);
                    }
                    break;
                case FieldValidationOperators.Less:
                    if (bothAreDecimals)
                    {
                        // Less mirrors Greater: 0.998 against 1 passes, while 0.9995 fails.
                        if (fieldValue2 - fieldValue1 <= new decimal(0.001))
                            throw new CheckpointFailureException(
                             "Value found '" + field + "' is not less than '" + value +
                             "' (" + typeValue + "," + evalValue + "," + subValue + "," + cmdValue + ") for " + componentName);
                    }
                    else
                    {
                        if (string.Compare(field, value, true, CultureInfo.InvariantCulture) >= 0)
                            throw new CheckpointFailureException(
                             "Value found '" + field + "' is not less than '" + value +
                             "' (" + typeValue + "," + evalValue + "," + subValue + "," + cmdValue + ") for " + componentName);
                    }
                    break;
                case FieldValidationOperators.GreaterOrEqual: // >=
                    if (bothAreDecimals)
                    {
                        // Greater or equal fails only when the expected value exceeds the field by
                        // more than 0.001, so 0.9995 against 1 passes.
                        if (fieldValue2 - fieldValue1 > new decimal(0.001))
                            throw new CheckpointFailureException(
                             "Value found '" + field + "' is less than '" + value +
                             "' (" + typeValue + "," + evalValue + "," + subValue + "," + cmdValue + ") for " + componentName);
                    }
                    else
                    {
                        if (string.Compare(field, value, true, CultureInfo.InvariantCulture) < 0)
                            throw new CheckpointFailureException(
                             "Value found '" + field + "' is less than '" + value +
                             "' (" + typeValue + "," + evalValue + "," + subValue + "," + cmdValue + ") for " + componentName);
                    }
                    break;
                case FieldValidationOperators.LessOrEqual: // <=
                    if (bothAreDecimals)
                    {
                        // Less or equal fails only when the field exceeds the expected value by
                        // more than 0.001.
                        if (fieldValue1 - fieldValue2 > new decimal(0.001))
                            throw new CheckpointFailureException(
                             "Value found '" + field + "' is greater than '" + value +
                             "' (" + typeValue + "," + evalValue + "," + subValue + "," + cmdValue + ") for " + componentName);
                    }
                    else
                    {
                        if (string.Compare(field, value, true, CultureInfo.InvariantCulture) > 0)
                            throw new CheckpointFailureException(
                             "Value found '" + field + "' is greater than '" + value +
                             "' (" + typeValue + "," + evalValue + "," + subValue + "," + cmdValue + ") for " + componentName);
                    }
                    break;
                case FieldValidationOperators.Expression:

                    if (!IsEmpty(validationCondition))
                    {
                        // The Condition sees both sides as {Value} and {Field}, e.g. "{Field} >
                        // {Value}" with 7 and 5 becomes "7 > 5", and it must return a boolean.
                        SetVariable(VALUE_VARIABLE, value);
                        SetVariable(FIELD_VARIABLE, field);
                        object evalue = EvaluateDynamicExpression(validationCondition);
                        if (evalue is bool)
                        {
                            if (!(bool)evalue)
                                throw new CheckpointFailureException("Exression is false for: '" + field + "' , '" + value + "' (" + typeValue + "," + evalValue + "," + subValue + "," + cmdValue + ") for " + componentName);
                        }
                        else
                        {
                            throw new CheckpointFailureException(string.Format("Expression must return boolean"));
                        }
                    }
                    else
                    {
                        throw new CheckpointFailureException(string.Format("No Condition defined for Check."));
                    }
                    break;
                case FieldValidationOperators.Equal:
                default: // ==
                    if (bothAreDecimals)
                    {
                        // Equal accepts differences up to 0.001, so 1.0005 equals 1.
                        if (Math.Abs(fieldValue1 - fieldValue2) > new decimal(0.001))
                            throw new CheckpointFailureException("Value found '" + field + "' is different from '" + value +
                              "' (" + typeValue + "," + evalValue + "," + subValue + "," + cmdValue + ") for " + componentName);
                    }
                    else
                    {
                        if (string.Compare(field, value, true, CultureInfo.InvariantCulture) != 0)
                            throw new CheckpointFailureException("Value found '" + field + "' is different from '" + value +
                              "' (" + typeValue + "," + evalValue + "," + subValue + "," + cmdValue + ") for " + componentName);
                    }
                    break;
            }
        }

        /// <summary>
        /// Checks a field, matrix cell or grid cell against Value and, separately, its Enabled
        /// state. The read value and the expected value go through the same type normalisation; the
        /// read value can pass through Expression with {Field} set, and the expected value gets
        /// variables, NOW dates and, for strings, translation.
        /// </summary>
        public bool Execute(BXTestScriptCheckField cmd)
        {
            try
            {
                if (ExecuteProcessSkip(cmd))
                {

                    CommandExecutionStarted(cmd);
                    TXTestCommandContext tcc = new TXTestCommandContext(App, cmd.FormType, cmd.Instance, cmd.ItemID, cmd.Column, cmd.Row, cmd.RowSpecified, null, CurrentRows, myVariables);

                    // any exception generated in TryGetItemOrMatrixCell will be thrown here
                    if (tcc.Exception != null)
                    {
                        throw tcc.Exception;
                    }

                    // Without Value only the Enabled check below runs.
                    if (cmd.Value != null)
                    {
                        // need to convert date objects to valid date when returned. else we get errors from the datetime.tryparse
                        string format = null;
                        if (!IsEmpty(cmd.Format))
                        {
                            format = SubstituteVariable(cmd.Format);
                        }

                        string field = null;
                        if (tcc.MatrixCell != null)
                        {
                            field = GetValue(tcc.MatrixCellSpecific, tcc.MatrixColumn.Type);
                        }
                        else if (tcc.GridDataCell != null)
                        {
                            field = ToValueString(tcc.GridDataCell.Value);
                        }
                        else
                        {
                            field = GetValue(tcc.ItemSpecific, tcc.Item.Type);
                        }

                        // wird aus einem objekt eine "valide" feldvalidierung
                        field = GetStringFromTypedValue(cmd.ValueType, field, format);

                        // Expression can derive the compared value from the read one, with {Field}
                        // holding the normalised text.
                        if (!IsEmpty(cmd.Expression))
                        {
                            SetVariable(FIELD_VARIABLE, field);
                            object evalue = EvaluateDynamicExpression(cmd.Expression);

                            field = ToValueString(evalue);
                        }

                        var subValue = SubstituteVariable(cmd.Value); //$ is the alert sign for either a expression or a variable in a dedicated command attribute
                        var evalValue = EvaluateValueExpression(subValue);

                        string value = GetStringFromTypedValue(cmd.ValueType, evalValue, format);
                        {
                            // convert from Strings from SAP UI to our language
                            var compareToValue = value;
                            if (cmd.ValueType == VariableType.String)
                            {
                                compareToValue = LanguageDictionary.LanguageTransform(compareToValue).Trim();
                            }

                            FieldValidation(cmd.Op, field, compareToValue, value, evalValue, subValue, cmd.Value, cmd.Condition, tcc, null);
                        }
                    }

                    // Enabled means Editable for matrix and grid columns and Enabled for plain
                    // items.
                    bool enabled;
                    if (tcc.MatrixColumn != null)
                    {
                        enabled = tcc.MatrixColumn.Editable;
                    }
                    else if (tcc.GridColumn != null)
                    {
                        enabled = tcc.GridColumn.Editable;
                    }
                    else
                    {
                        enabled = tcc.Item.Enabled;
                    }

                    // Enabled is checked only when specified, and only after any value check has
                    // passed.
                    if (cmd.EnabledSpecified && enabled != cmd.Enabled)
                    {
                        throw new CheckpointFailureException("Enabled property " + enabled + " is different from " + cmd.Enabled + " for " + tcc);
                    }

                    SetFormsForAutoFormPosition(tcc);

                    CommandExecutionCompleted(cmd);
                }
                return true;
            }
            catch (CheckpointFailureException ex)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, ex);
            }
            catch (Exception ex)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, ex);
            }
        }

        /// <summary>
        /// Checks a stored variable against Value the way CheckField checks a field; the name must
        /// be the stored braced form, and an unknown name is a script error. Translated string
        /// values are not trimmed here.
        /// </summary>
        public bool Execute(BXTestScriptCheckVariable cmd)
        {
            try
            {
                if (ExecuteProcessSkip(cmd))
                {

                    CommandExecutionStarted(cmd);

                    if (cmd.Value != null)
                    {
                        // need to convert date objects to valid date when returned. else we get errors from the datetime.tryparse
                        string format = null;
                        if (!IsEmpty(cmd.Format))
                        {
                            format = SubstituteVariable(cmd.Format);
                        }

                        string field = this.GetVariable(cmd.Name);

                        // wird aus einem objekt eine "valide" feldvalidierung
                        field = GetStringFromTypedValue(cmd.ValueType, field, format);

                        if (!IsEmpty(cmd.Expression))
                        {
                            SetVariable(FIELD_VARIABLE, field);
                            object evalue = EvaluateDynamicExpression(cmd.Expression);

                            field = ToValueString(evalue);
                        }

                        var subValue = SubstituteVariable(cmd.Value);
                        var evalValue = EvaluateValueExpression(subValue);

                        string value = GetStringFromTypedValue(cmd.ValueType, evalValue, format);
                        {
                            // convert from Strings from SAP UI to our language
                            var compareToValue = value;
                            if (cmd.ValueType == VariableType.String)
                            {
                                compareToValue = LanguageDictionary.LanguageTransform(compareToValue);
                            }

                            FieldValidation(
                                cmd.Op,
                                field,
                                compareToValue,
                                value,
                                evalValue,
                                subValue,
                                cmd.Value,
                                cmd.Condition,
                                null,
                                cmd.Name);
                        }
                    }
                    CommandExecutionCompleted(cmd);
                }

                return true;
            }
            catch (CheckpointFailureException ex)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, ex);
            }
            catch (Exception ex)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, ex);
            }
        }

        /// <summary>
        /// Replaces a value that consists only of a NOW expression with a yyyyMMdd date: "NOW",
        /// "{NOW}", "NOW+3", "{NOW - 2}" and the same forms with NOWEEKEND, in any case. Any other
        /// text, NOW inside longer text included, comes back unchanged.
        /// </summary>
        protected string EvaluateValueExpression(string val)
        {
            if (val != null)
            {
                try
                {
                    if (System.Text.RegularExpressions.Regex.IsMatch(val, @"\A\{NOW(?:EEKEND)?(?:[ ]*[+-][ ]*[0-9]+)?\}\Z", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                    {
                        bool noWeekend = val.StartsWith("{NOWEEKEND", StringComparison.InvariantCultureIgnoreCase);
                        // For "{NOW - 2}" the first four characters are dropped, trimming leaves
                        // "- 2}", and the closing brace is removed, giving "- 2"; the NOWEEKEND
                        // form drops ten characters instead.
                        string valSub = val.Substring(noWeekend ? 10 : 4).Trim();
                        valSub = valSub.Remove(valSub.Length - 1);
                        val = GetDateWithExtraDays(valSub, noWeekend);
                    }
                    else if (System.Text.RegularExpressions.Regex.IsMatch(val, @"\ANOW(?:EEKEND)?(?:[ ]*[+-][ ]*[0-9]+)?\Z", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                    {
                        bool noWeekend = val.StartsWith("NOWEEKEND", StringComparison.InvariantCultureIgnoreCase);
                        // Without braces, "NOW+3" drops three characters and leaves "+3".
                        string valSub = val.Substring(noWeekend ? 9 : 3).Trim();
                        val = GetDateWithExtraDays(valSub, noWeekend);
                    }
                }
                catch (ArgumentException aec)
                {
                    // An argument error, such as a day offset that leaves the DateTime range,
                    // becomes a checkpoint failure.
                    throw new CheckpointFailureException("The ValueExpression has an incorrect format. Exception message is: " + aec.ToString());
                }
            }
            return val;
        }

        /// <summary>
        /// Adds a signed day offset to today: "+3" adds 3 and "- 2" subtracts 2, while empty or
        /// unparsable text adds nothing. With noWeekend, a Saturday moves back one day and a Sunday
        /// back two, both to Friday.
        /// </summary>
        protected static string GetDateWithExtraDays(string valSub, bool noWeekend)
        {
            int extraDays = 0;
            if (valSub.StartsWith("+") && int.TryParse(valSub.Substring(1).Trim(), out extraDays))
            { }
            else if (valSub.StartsWith("-") && int.TryParse(valSub.Substring(1).Trim(), out extraDays))
            {
                extraDays = -extraDays;
            }

            DateTime retVal = DateTime.Now.AddDays(extraDays);
            if (noWeekend)
            {
                if (retVal.DayOfWeek == DayOfWeek.Saturday)
                    retVal = retVal.AddDays(-1);
                else if (retVal.DayOfWeek == DayOfWeek.Sunday)
                    retVal = retVal.AddDays(-2);
            }

            return retVal.ToString("yyyyMMdd");
        }

        #region coords
        /// <summary>
        /// Screen point of the target item for the movie pointer: form position plus item position
        /// plus fixed corrections, moved down to the row for matrices and grids, and capped at the
        /// form's right and bottom edges.
        /// </summary>
        protected Point CalculateCurrentCoord(TXTestCommandContext tcc)
        {
            Point coord = new Point();
            coord.Y = tcc.Item.Top + tcc.Form.Top + COORDCORRECTIONY;
            coord.X = tcc.Item.Left + tcc.Form.Left + COORDCORRECTIONX;

            if (tcc.Item.Type == BoFormItemTypes.it_MATRIX)
            {
                Matrix matrix = (Matrix)tcc.ItemSpecific;
                if (matrix.RowCount >= tcc.Row)
                {
                    // E.g. form top 100, item top 50 and row 3 give 100 + 50 + 115 + 3 * 16 + 8 =
                    // 321.
                    coord.Y = tcc.Item.Top + tcc.Form.Top + COORDCORRECTIONY + tcc.Row * MATRIXROWHEIGHT + MATRIXROWOFS;
                }
            }

            if (tcc.Item.Type == BoFormItemTypes.it_GRID)
            {
                Grid grid = (Grid)tcc.ItemSpecific;
                if (grid.Rows.Count >= tcc.Row)
                {
                    coord.Y = tcc.Item.Top + tcc.Form.Top + COORDCORRECTIONY + tcc.Row * MATRIXROWHEIGHT + MATRIXROWOFS;
                }
            }

            // check window size
            if (coord.X > tcc.Form.Left + tcc.Form.Width + COORDCORRECTIONX)
            {
                coord.X = tcc.Form.Left + tcc.Form.Width + COORDCORRECTIONX;
            }
            if (coord.Y > tcc.Form.Top + tcc.Form.Height + COORDCORRECTIONY)
            {
                coord.Y = tcc.Form.Top + tcc.Form.Height + COORDCORRECTIONY;
            }

            return coord;
        }
        #endregion

        /// <summary>
        /// Writes a value into an item, a matrix cell or column, or a grid cell or column. The
        /// value gets variables and NOW dates and is written back into the command, so the log
        /// shows what was set; a frame captioned with the value is taken before writing.
        /// </summary>
        public bool Execute(BXTestScriptSetField cmd)
        {
            try
            {
                if (ExecuteProcessSkip(cmd))
                {

                    CommandExecutionStarted(cmd);
                    // This context also gets WhereColumn, which SetGridCell uses to filter rows.
                    TXTestCommandContext tcc = new TXTestCommandContext(App, cmd.FormType, cmd.Instance, cmd.ItemID, cmd.Column, cmd.Row, cmd.RowSpecified, cmd.WhereColumn, CurrentRows, myVariables);
                    myPrevCoord = myCurrCoord;
                    if (tcc.Item != null)
                    {
                        myCurrCoord = CalculateCurrentCoord(tcc);
                    }


                    // any exception generated in TryGetItemOrMatrixCell will be thrown here
                    if (tcc.Exception != null)
                    {
                        throw tcc.Exception;
                    }

                    if (cmd.Value != null)
                    {
                        // value can contain variable from other variables beware of evaluation order
                        cmd.Value = this.SubstituteVariable(cmd.Value);
                        cmd.Value = EvaluateValueExpression(cmd.Value);

                        if (!IsEmpty(cmd.Expression))
                        {
                            // special handling
                            SetVariable(VALUE_VARIABLE, cmd.Value);
                            object evalue = EvaluateDynamicExpression(cmd.Expression);
                            // The expression result goes into a variable named by the value text,
                            // while the field still receives the value.
                            SetVariable(cmd.Value, ToValueString(evalue));
                        }

                        // CondValue is prepared the same way, then translated, and selects grid
                        // rows in SetGridCell.
                        if (!IsEmpty(cmd.CondValue))
                        {
                            cmd.CondValue = this.SubstituteVariable(cmd.CondValue);
                            cmd.CondValue = EvaluateValueExpression(cmd.CondValue);
                            cmd.CondValue = LanguageDictionary.LanguageTransform(cmd.CondValue);

                        }
                        this.myCommentForNextScreenshot = "*SETFIELD*" + cmd.Value;
                        AutoSaveScreenshotIfEnabled();

                        if (tcc.MatrixColumn != null)
                        {
                            SetMatrixCell(cmd, tcc);
                        }
                        else if (tcc.Grid != null)
                        {
                            SetGridCell(cmd, tcc);
                        }
                        else
                        {
                            // Without a matrix column or grid the context must name an item.
                            if (tcc.Item == null)
                                throw new ScriptErrorException("No ItemCode selected in SetValue command");

                            SetValue(tcc.ItemSpecific, tcc.Item.Type, cmd.Value);
                        }
                    }
                    else
                    {
                        // A missing value only warns; the command still completes.
                        AutoSaveScreenshotIfEnabled();

                        cmd.ExecutionStatus.Warning = true;
                        cmd.ExecutionStatus.WarningSpecified = true;
                        cmd.ExecutionStatus.Text = "Value not specified";
                    }

                    SetFormsForAutoFormPosition(tcc);
                    CommandExecutionCompleted(cmd);
                }
                return true;
            }
            catch (CheckpointFailureException ex)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, ex);
            }
            catch (Exception ex)
            {
                if (ex.Message == "Exception from HRESULT: 0xFFFFF429")
                {
                    //"0xFFFFF429" is the code when the user doesn't have permissions for saving data owners
                    //'In this case there isn't an informative exception and we are going to throw a ScriptErrorException
                    ScriptErrorException exScript = new ScriptErrorException(ex.Message);
                    return CommandExecutionExceptioned(true, cmd, exScript);
                }
                else
                {
                    DebugLog(ex.Data.ToString());
                    return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, ex);
                }
            }
        }

        /// <summary>
        /// Sets one grid cell, or with no cell every row of the column. When CondValue and a where
        /// column are both given, only rows whose where-column value equals CondValue exactly are
        /// set, and each of them becomes the current row, so the last match is remembered. Edit
        /// text columns are clicked on the row after it is set.
        /// </summary>
        private void SetGridCell(BXTestScriptSetField cmd, TXTestCommandContext tcc)
        {
            if (tcc.GridDataCell != null)
            {
                SetValue(tcc.GridDataCell, default(BoFormItemTypes), cmd.Value);

                // GridColumn.Click takes the same 0-based row index as the loop below, while
                // tcc.Row is 1-based.
                if (tcc.GridColumn is EditTextColumn)
                    tcc.GridColumn.Click(tcc.Row - 1);
            }
            else
            {
                int rowCount = tcc.GridDataTable.Rows.Count;
                DataCells whereCells = tcc.GridWhereColumn != null ? tcc.GridWhereDataColumn.Cells : null;
                DataCells cells = tcc.GridDataColumn.Cells;
                for (int gridRow = 0; gridRow < rowCount; gridRow++)
                {
                    bool ok = true;
                    if (!IsEmpty(cmd.CondValue) && tcc.GridWhereColumn != null)
                    {
                        string value = ToValueString(whereCells.Item(gridRow).Value);
                        if (value == cmd.CondValue)
                        {
                            tcc.Row = gridRow + 1;
                            CurrentRows[tcc.QualifiedItemID] = tcc.Row;
                        }
                        else
                            ok = false;
                    }

                    if (ok)
                    {
                        try
                        {
                            SetValue(cells.Item(gridRow), default(BoFormItemTypes), cmd.Value);

                            if (tcc.GridColumn is EditTextColumn)
                                tcc.GridColumn.Click(gridRow);
                        }
                        catch (Exception e)
                        {
                            if (!cmd.IgnoreError) throw new ScriptErrorException("In grid row " + gridRow + " " + e.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets one matrix cell, or every row from 1 to RowCount of the column; a failing row stops
        /// the loop unless IgnoreError is true.
        /// </summary>
        private void SetMatrixCell(BXTestScriptSetField cmd, TXTestCommandContext tcc)
        {
            if (tcc.MatrixCell != null)
            {
                SetValue(tcc.MatrixCellSpecific, tcc.MatrixColumn.Type, cmd.Value);
            }
            else
            {
                int rowCount = tcc.Matrix.RowCount;
                Cells cells = tcc.MatrixColumn.Cells;
                BoFormItemTypes type = tcc.MatrixColumn.Type;
                for (int i = 1; i <= rowCount; i++)
                {
                    try
                    {
                        SetValue(tcc.Matrix.GetCellSpecific(tcc.Column, i), type, cmd.Value);
                    }
                    catch (Exception e)
                    {
                        if (!cmd.IgnoreError) throw new ScriptErrorException("In matrix row " + i + " " + e.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Positions a form either by explicit X, Y, Width and Height or by a strategy: Cascade,
        /// Center or FullScreen.
        /// </summary>
        public bool Execute(BXTestScriptSetFormPosition cmd)
        {
            try
            {
                if (ExecuteProcessSkip(cmd))
                {
                    CommandExecutionStarted(cmd);

                    TXTestCommandContext tcc = new TXTestCommandContext(App, cmd.FormType, cmd.Instance, myVariables, false);

                    // any exception generated in TryGetItemOrMatrixCell will be thrown here
                    if (tcc.Exception != null)
                    {
                        throw tcc.Exception;
                    }

                    if (tcc.Form != null)
                    {
                        Desktop desktop = App.Desktop;

                        if (cmd.AutoPositionStrategySpecified)
                        {
                            if (cmd.AutoPositionStrategy == BXTestScriptSetFormPositionAutoPositionStrategy.Cascade)
                            {
                                // Remembered forms that have closed, or were never set, are
                                // dropped before cascading.
                                try
                                {
                                    App.GetForm(myFormOld.TypeEx, 0);
                                }
                                catch
                                {
                                    myFormOld = null;
                                }
                                try
                                {
                                    App.GetForm(myFormNew.TypeEx, 0);
                                }
                                catch
                                {
                                    myFormNew = null;
                                }
                                if (myFormOld != null)
                                {
                                    // Cascade places the form 20 pixels right and down from the
                                    // older remembered form, else from the newer one, else at (20,
                                    // 20); an older form at (100, 80) puts this one at (120, 100).
                                    tcc.Form.Left = myFormOld.Left + 20;
                                    tcc.Form.Top = myFormOld.Top + 20;
                                }
                                else if (myFormNew != null)
                                {
                                    tcc.Form.Left = myFormNew.Left + 20;
                                    tcc.Form.Top = myFormNew.Top + 20;
                                }
                                else
                                {
                                    tcc.Form.Left = 20;
                                    tcc.Form.Top = 20;
                                }
                                int right = tcc.Form.Left + tcc.Form.Width;
                                int bottom = tcc.Form.Top + tcc.Form.Height;

                                // A form that runs past the desktop is shrunk: on a desktop 900
                                // wide, a form at left 120 with width 800 is cut to 780.
                                if (desktop.Width < right) tcc.Form.Width = desktop.Width - tcc.Form.Left;
                                if (desktop.Height < bottom) tcc.Form.Height = desktop.Height - tcc.Form.Top;
                            }
                            else if (cmd.AutoPositionStrategy == BXTestScriptSetFormPositionAutoPositionStrategy.Center)
                            {
                                // Center uses the desktop height less 115: a 1280 by 1024 desktop
                                // and a 600 by 400 form give left 340 and top 254.
                                int centerX = desktop.Width / 2;
                                int centerY = (desktop.Height - COORDCORRECTIONY) / 2;

                                tcc.Form.Left = centerX - (tcc.Form.Width / 2);
                                tcc.Form.Top = centerY - (tcc.Form.Height / 2);
                            }
                            else if (cmd.AutoPositionStrategy == BXTestScriptSetFormPositionAutoPositionStrategy.FullScreen)
                            {
                                tcc.Form.State = BoFormStateEnum.fs_Maximized;
                            }
                        }
                        else
                        {
                            if (cmd.XSpecified) tcc.Form.Left = cmd.X;
                            if (cmd.YSpecified) tcc.Form.Top = cmd.Y;
                            if (cmd.WidthSpecified) tcc.Form.Width = cmd.Width;
                            if (cmd.HeightSpecified) tcc.Form.Height = cmd.Height;
                        }
                    }

                    AutoSaveScreenshotIfEnabled();
                    SetFormsForAutoFormPosition(tcc);

                    CommandExecutionCompleted(cmd);
                }
                return true;
            }
            catch (Exception ex)
            {
                return CommandExecutionExceptioned(false, cmd, ex);
            }
        }

        /// <summary>
        /// Keeps the two most recent distinct forms: a form that is already the newest is not
        /// recorded again; otherwise the newest becomes the older one.
        /// </summary>
        protected void SetFormsForAutoFormPosition(TXTestCommandContext tcc)
        {
            if (myFormNew == null || myFormNew.UniqueID != tcc.Form.UniqueID)
            {
                myFormOld = myFormNew;
                myFormNew = tcc.Form;
            }
        }

        /// <summary>
        /// Checks a form's mode and visibility; a missing form fails only when the form was
        /// expected to be visible.
        /// </summary>
        public bool Execute(BXTestScriptCheckForm cmd)
        {
            try
            {
                if (ExecuteProcessSkip(cmd))
                {
                    CommandExecutionStarted(cmd);

                    TXTestCommandContext tcc = new TXTestCommandContext(App, cmd.FormType, cmd.Instance, myVariables, true);

                    // any exception generated in TryGetItemOrMatrixCell will be thrown here
                    if (tcc.Exception != null)
                    {
                        throw tcc.Exception;
                    }

                    if (tcc.Form != null)
                    {
                        if (cmd.FormModeSpecified)
                        {
                            FormModes mode = GetFormMode(tcc.Form.Mode);

                            if (mode != cmd.FormMode)
                            {
                                throw new CheckpointFailureException(string.Format("Mode of Form {0} is \"{1}\" however it should be \"{2}\"", cmd.FormType, mode, cmd.FormMode.ToString()));
                            }
                        }

                        if (cmd.VisibleSpecified && tcc.Form.Visible != cmd.Visible)
                        {
                            throw new CheckpointFailureException(string.Format("Visibility of Form {0} is \"{1}\" however it should be \"{2}\"", cmd.FormType, tcc.Form.Visible, cmd.Visible));
                        }
                    }
                    else
                    {
                        if (cmd.VisibleSpecified && cmd.Visible)
                        {
                            if (cmd.Visible)
                                throw new CheckpointFailureException(string.Format("Visibility of Form {0} should be \"{1}\" but form doesn't exist", cmd.FormType, cmd.Visible));
                        }
                    }

                    if (tcc.Form != null)
                        SetFormsForAutoFormPosition(tcc);

                    CommandExecutionCompleted(cmd);
                }

                return true;
            }
            catch (Exception ex)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, ex);
            }
        }

        /// <summary>
        /// Maps client form modes to the script's mode names; any other mode counts as OK.
        /// </summary>
        protected FormModes GetFormMode(BoFormMode formMode)
        {
            switch (formMode)
            {
                case BoFormMode.fm_FIND_MODE:
                    return FormModes.Find;
                case BoFormMode.fm_OK_MODE:
                    return FormModes.OK;
                case BoFormMode.fm_UPDATE_MODE:
                    return FormModes.Update;
                case BoFormMode.fm_ADD_MODE:
                    return FormModes.Add;
                case BoFormMode.fm_VIEW_MODE:
                    return FormModes.View;
                case BoFormMode.fm_PRINT_MODE:
                    return FormModes.Print;
                case BoFormMode.fm_EDIT_MODE:
                    return FormModes.Edit;
                default:
                    return FormModes.OK;
            }
        }

        /// <summary>
        /// Writes Value, as given, into the user data source BxTSTDS of the first form of the given
        /// type; a missing source is a program error, and IgnoreError does not soften it.
        /// </summary>
        public bool Execute(BXTestScriptSetTestUserDataSource cmd)
        {
            try
            {
                if (ExecuteProcessSkip(cmd))
                {

                    CommandExecutionStarted(cmd);
                    Form form = App.GetForm(cmd.FormType, 0);

                    UserDataSource uds = null;
                    UserDataSources ulist = form.DataSources.UserDataSources;
                    try
                    {
                        if (ulist.Count != 0)
                        {
                            uds = ulist.Item("BxTSTDS");
                        }
                    }
                    catch { }

                    if (uds == null)
                    {
                        throw new Exception("Test user data source does not exist in the form");
                    }

                    uds.ValueEx = cmd.Value;
                    CommandExecutionCompleted(cmd);
                }

                return true;
            }
            catch (Exception ex)
            {
                return CommandExecutionExceptioned(false, cmd, ex);
            }
        }

        /// <summary>
        /// Waits for a collected item or progress bar event that matches the command, polling every
        /// 200 ms. TimeOut defaults to 1000 ms; a positive TimeOut ends the wait after that many
        /// milliseconds, and zero or less waits up to 5 minutes. Finding no match fails the
        /// command.
        /// </summary>
        public bool Execute(BXTestScriptWaitEvent cmd)
        {
            try
            {
                if (ExecuteProcessSkip(cmd))
                {
                    CommandExecutionStarted(cmd);

                    IList<BxItemEvent> events = App.GetCollectedEvents();
                    IList<BxProgressBarEvent> pevents = App.GetCollectedProgressBarEvents();
                    if (!cmd.TimeOutSpecified)
                    {
                        cmd.TimeOut = 1000;
                    }
                    DateTime start = DateTime.Now;
                    BxItemEvent evtCollected = null;
                    BxProgressBarEvent evtCollectedPBar = null;

                    while (true)
                    {
                        if (events.Count > 0 || pevents.Count > 0)
                        {
                            evtCollected = ContainsEvent(events, cmd);
                            evtCollectedPBar = ContainsEventPBar(pevents, cmd);
                        }
                        // With TimeOut 0 the time test turns true only after 5 minutes, because
                        // the elapsed milliseconds exceed 0 right away.
                        if (evtCollected != null || evtCollectedPBar != null ||
                            ((cmd.TimeOut > 0 || (DateTime.Now - start).TotalMinutes > 5) &&
                             (DateTime.Now - start).TotalMilliseconds > cmd.TimeOut))
                        {
                            break;
                        }

                        Thread.Sleep(200);
                        events = App.GetCollectedEvents();
                        pevents = App.GetCollectedProgressBarEvents();
                    }

                    if (evtCollected != null)
                    {
                        DebugLog(string.Format("Event {0} found for FormType {1}", evtCollected.EventType, cmd.FormType));
                    }
                    else if (evtCollectedPBar != null)
                    {
                        DebugLog(string.Format("Event {0} found for FormType {1}", evtCollectedPBar.EventType, cmd.FormType));
                    }
                    else
                    {
                        throw new Exception(string.Format("Event NOT found for FormType {0}", cmd.FormType));
                    }

                    CommandExecutionCompleted(cmd);
                }

                return true;
            }
            catch (Exception ex)
            {
                return CommandExecutionExceptioned(cmd.IgnoreErrorSpecified && cmd.IgnoreError, cmd, ex);
            }
        }

        /// <summary>
        /// Returns the first matching item event, or null.
        /// </summary>
        public BxItemEvent ContainsEvent(IList<BxItemEvent> events, BXTestScriptWaitEvent cmd)
        {
            foreach (BxItemEvent evt in events)
            {
                if (EventFound(evt, cmd))
                    return evt;
            }

            return null;
        }

        public BxProgressBarEvent ContainsEventPBar(IList<BxProgressBarEvent> events, BXTestScriptWaitEvent cmd)
        {
            foreach (BxProgressBarEvent evt in events)
            {
                if (EventFoundPBar(evt, cmd))
                    return evt;
            }

            return null;
        }

        /// <summary>
        /// Only null and the empty string count as empty; whitespace does not.
        /// </summary>
        public static bool IsEmpty(string v)
        {
            return v == null || v.Length == 0;
        }

        /// <summary>
        /// The event type name must contain the command's EventType, ignoring case, so "LOAD"
        /// matches et_FORM_LOAD. FormType, when given, must equal the event's form type exactly,
        /// and ItemID, when also given, must equal its item UID.
        /// </summary>
        public bool EventFound(BxItemEvent ie, BXTestScriptWaitEvent cmd)
        {
            bool result = false;
            if (ie.EventType.ToString().ToUpper().Contains(cmd.EventType.ToUpper()))
            {
                if (IsEmpty(cmd.FormType))
                {
                    result = true;
                }
                else
                {
                    if (ie.FormTypeEx == cmd.FormType)
                    {
                        if (IsEmpty(cmd.ItemID))
                        {
                            result = true;
                        }
                        else
                        {
                            result = cmd.ItemID == ie.ItemUID;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Progress bar events match on event type alone; FormType and ItemID are not checked.
        /// </summary>
        public bool EventFoundPBar(BxProgressBarEvent ie, BXTestScriptWaitEvent cmd)
        {
            bool result = false;
            if (ie.EventType.ToString().ToUpper().Contains(cmd.EventType.ToUpper()))
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Turns a script argument into a list of files and a log location. A directory gives its
        /// .xml files in sorted order plus a log directory; a file gives itself plus its own
        /// directory or the given log file. A path that is neither returns false.
        /// </summary>
        protected static bool ProcessPath(string inPath, string logPath, TXTestScriptExecutor caller, BxTestExecutorParameters testParams, out string specLogPath, out string[] xmlList)
        {
            specLogPath = null;
            xmlList = null;

            if (Directory.Exists(inPath))  // directory
            {

                // directory exists. now does it exist and does it contain XML files?
                // collect files from this directory that are XMLSCRIPT files
                xmlList = Directory.GetFiles(inPath, "*.xml");
                // Sorting fixes the run order, so files named 01_Setup.xml and 02_Order.xml run in
                // that order.
                Array.Sort(xmlList);

                if (caller == null && logPath != null)
                    specLogPath = Path.Combine(Path.GetFullPath(logPath), "\\"); //Windows Vista compatibility
                else
                    specLogPath = Path.Combine(Path.GetFullPath(inPath), "\\log\\"); //Windows Vista compatibility

            }
            else if (File.Exists(inPath))  // seperate file
            {
                if (caller == null && Path.HasExtension(logPath))
                {
                    specLogPath = Path.GetFullPath(logPath);
                }
                else
                    specLogPath = Path.GetDirectoryName(inPath);

                xmlList = new String[] { inPath };
            }
            else
            {
                return false;
            }

            if (xmlList == null) throw new Exception("xmlList is  null when called with inPath=" + inPath + ", logPath=" + logPath);

            return true;
        }

        #region Backup Database Support
        /// <summary>
        /// Doubles single quotes for use inside a quoted SQL literal, so it's becomes it''s.
        /// </summary>
        private static string EscapeSqlLiteral(string text)
        {
            return text == null ? null : text.Replace("'", "''");
        }

        /// <summary>
        /// Doubles closing brackets for use inside a bracketed SQL identifier.
        /// </summary>
        private static string EscapeSqlIdentifier(string text)
        {
            return text == null ? null : text.Replace("]", "]]");
        }

        /// <summary>
        /// Backs up the test database to testParams.BackupPath with a BACKUP DATABASE statement,
        /// through SqlClient when a connection string was given and otherwise through OSQL.EXE with
        /// Windows authentication.
        /// </summary>
        public static void BackupDatabase(BxTestExecutorParameters testParams, string xmlFile, bool overwrite, bool differential)
        {
            // dbserver
            string sqlserver = myTestApplication.ServerName;

            // database
            string sqldatabase = myTestApplication.DatabaseName;

            // backup path and file name
            string mediafilename = testParams.BackupPath;

            // media name
            string mediaidentifier = Path.GetFileName(xmlFile) + " " + DateTime.Now.ToString("yyyyMMddHHmm");

            // other options

            // differential
            string sqloptions = "";
            // Options are joined with commas after WITH: a differential run for Order.xml gives
            // "WITH DIFFERENTIAL , NAME='Order.xml <yyyyMMddHHmm>' ". A full backup has no script
            // file, so its NAME is a space and the time stamp, followed by INIT.
            if (differential) sqloptions = "DIFFERENTIAL ";

            // media identifier
            if (!IsEmpty(mediaidentifier))
                sqloptions += (!IsEmpty(sqloptions) ? ", " : "") + "NAME='" + EscapeSqlLiteral(mediaidentifier) + "' ";

            // overwrite params
            if (overwrite) sqloptions += (!IsEmpty(sqloptions) ? ", " : "") + "INIT ";

            // create the options
            if (!IsEmpty(sqloptions)) sqloptions = "WITH " + sqloptions;

            // create the final command
            string cmd = string.Format("BACKUP DATABASE [{0}] TO disk = '{1}' {2} ", EscapeSqlIdentifier(sqldatabase), EscapeSqlLiteral(mediafilename), sqloptions);

            // execute the command
            if (!IsEmpty(testParams.SQLConnectionString))
            {
                // The connection string option is "Y" for integrated security or
                // "N###user###password"; server and database come from the application.
                SqlConnectionStringBuilder scsbD = new SqlConnectionStringBuilder();
                string[] splits = testParams.SQLConnectionString.Split(new string[] { "###" }, StringSplitOptions.None);
                scsbD.DataSource = sqlserver;
                scsbD.InitialCatalog = sqldatabase;
                scsbD.IntegratedSecurity = splits[0].ToUpper() == "Y";
                if (!scsbD.IntegratedSecurity)
                {
                    scsbD.UserID = splits[1];
                    scsbD.Password = splits[2];
                }
                try
                {
                    using (SqlConnection destination = new SqlConnection(scsbD.ConnectionString))
                    {
                        using (SqlCommand command = new SqlCommand(cmd, destination))
                        {
                            destination.Open();
                            // The statement runs through ExecuteReader, and the empty reader is
                            // only disposed.
                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                            }
                            destination.Close();
                        }
                    }
                }
                catch (Exception e)
                {
                    throw new Exception("BackupDatabase exception, cmd: " + cmd + " message: " + e.ToString());
                }
            }
            else
            {

                // create the arguments for the process
                string progargs = string.Format("-S \"{0}\" -E -Q\"{1}\" ", sqlserver, cmd);

                // execute the command via the SQL Server Tools Backup command line.
                try
                {
                    // osql runs the statement with -Q and Windows authentication (-E) and is given
                    // up to 1200 seconds.
                    ExecuteCommand("OSQL.EXE", progargs, true);
                }
                catch (Exception e)
                {
                    throw new Exception("BackupDatabase exception, cmd: OSQL.EXE " + progargs + ", message: " + e.ToString());
                }
            }
        }
        #endregion

        /// <summary>
        /// Statement that makes sure the disable_user_confirmations setting row exists, inserting
        /// it with 'N' when missing, and then sets its value; {0} is the database and {1} is Y or
        /// N. SetUserConfirmationsDisabled uses only the SQL Server form.
        /// </summary>
        private static string CONFIRM_SQL
        {
            get
            {
                if (BxCoreUtility.DBTYPE_HANA)
                {
                    return
                   @"CREATE PROCEDURE ""BxTester_UserConfirms""()
AS
	columnExists INT;
BEGIN
	SELECT COUNT(*) INTO columnExists FROM ""BxPro_global_settings"" WHERE ""global_code"" = 'disable_user_confirmations';
	IF :columnExists = 0 THEN
		INSERT INTO ""BxPro_global_settings""
				(""global_type""
						   ,""global_code""
						   ,""global_value1""
						   ,""global_value2""
						   ,""global_value3""
						   ,""comment"")
						VALUES
						   ('business_rules'
						   ,'disable_user_confirmations'
						   ,'N'
						   ,''
						   ,NULL
						   ,NULL);
					END IF;
				END;

				CALL ""BxTester_UserConfirms""();

				DROP PROCEDURE ""BxTester_UserConfirms"";

				UPDATE ""BxPro_global_settings""
				SET ""global_value1"" = '{1}'
				WHERE ""global_code"" = 'disable_user_confirmations'";
                }
                else
                {
                    return @"
						IF (
				SELECT COUNT(*) 
				FROM [{0}].[trimergo].[global_settings]
				WHERE global_code = 'disable_user_confirmations' 
				) = 0
				BEGIN

				INSERT INTO [{0}].[trimergo].[global_settings]
						   ([global_type]
						   ,[global_code]
						   ,[global_value1]
						   ,[global_value2]
						   ,[global_value3]
						   ,[comment])
					 VALUES
						   ('business_rules'
						   ,'disable_user_confirmations'
						   ,'N'
						   ,''
						   ,NULL
						   ,NULL)

				END

				UPDATE [{0}].[trimergo].[global_settings]
				SET global_value1 = '{1}'
				WHERE global_code = 'disable_user_confirmations'";
                }
            }
        }

        /// <summary>
        /// Switches the confirmation setting in the database; it runs only on SQL Server and only
        /// when a connection string was given, and a failure goes to debug output instead of being
        /// thrown.
        /// </summary>
        public static void SetUserConfirmationsDisabled(BxTestExecutorParameters testParams, bool disabled)
        {
            if (!BxCoreUtility.DBTYPE_HANA)
            {
                // dbserver
                string sqlserver = myTestApplication.ServerName;

                // database
                string sqldatabase = myTestApplication.DatabaseName;

                // create the final command
                string sqlcmd = string.Format(CONFIRM_SQL, EscapeSqlIdentifier(sqldatabase), disabled ? 'Y' : 'N');

                // execute the command
                if (!IsEmpty(testParams.SQLConnectionString))
                {
                    SqlConnectionStringBuilder scsbD = new SqlConnectionStringBuilder();
                    string[] splits = testParams.SQLConnectionString.Split(new string[] { "###" }, StringSplitOptions.None);
                    scsbD.DataSource = sqlserver;
                    scsbD.InitialCatalog = sqldatabase;
                    scsbD.IntegratedSecurity = splits[0].ToUpper() == "Y";
                    if (!scsbD.IntegratedSecurity)
                    {
                        scsbD.UserID = splits[1];
                        scsbD.Password = splits[2];
                    }
                    try
                    {
                        using (SqlConnection destination = new SqlConnection(scsbD.ConnectionString))
                        {
                            using (SqlCommand command = new SqlCommand(sqlcmd, destination))
                            {
                                destination.Open();
                                using (SqlDataReader reader = command.ExecuteReader())
                                {
                                }
                                destination.Close();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.WriteLine("SetUserConfirmationsDisabled failed, cmd: " + sqlcmd + " message: " + e.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Runs a program, waiting up to 1200 seconds when asked, and reports whether its exit code
        /// was 0.
        /// </summary>
        protected static bool ExecuteCommand(string exe, string args, bool waitForExit)
        {
            string workingDirectory = null;
            Process process = RunCommand(exe, args, waitForExit, 1200, workingDirectory);
            if (process.ExitCode != 0)
                return false;
            return true;
        }

        #region Running Processes Support
        /// <summary>
        /// Starts a hidden program with redirected output; reading that output asynchronously keeps
        /// the child from blocking on a full output pipe.
        /// </summary>
        protected static Process RunCommand(string exeName, string commandLine, bool waitForExit, int timeoutSeconds, string workingDirectory)
        {

            // create the new prog item
            Process prog = new Process();

            SetProcessStartInfo(exeName, commandLine, workingDirectory, prog);
            Debug.WriteLine("Starting " + prog.StartInfo.FileName + " with parameters: " + prog.StartInfo.Arguments);

            // start the process
            prog.Start();
            // Requires RedirectStandardOutput, which SetProcessStartInfo sets before Start.
            prog.BeginOutputReadLine();

            // wait for the process to exit if required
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
            // The working directory defaults to the program's directory; a bare name such as
            // "OSQL.EXE" gives an empty directory, which means the current one.
            prog.StartInfo.WorkingDirectory = IsEmpty(workingDirectory) ? Path.GetDirectoryName(exeName) : workingDirectory;
        }

        #endregion

        #region Number Formater
        /// <summary>
        /// Culture-independent text for values that go into variables and comparisons: null gives
        /// "", numbers use '.' with six decimals, dates use yyyyMMdd, booleans give Y or N, and
        /// other types use their own ToString.
        /// </summary>
        public static string ToString(object val)
        {
            if (val == null) return "";
            if (val is string) return (string)val;
            if (val is int) return IntToString((int)val);
            if (val is double) return DoubleToString((double)val);
            if (val is decimal) return DecimalToString((decimal)val);
            if (val is DateTime) return DateToString((DateTime)val);
            if (val is bool) return BoolToString((bool)val);

            return val.ToString();
        }

        public static string IntToString(int newValue)
        {
            // Int32.MinValue stands for no value and gives an empty string; other values give
            // plain digits such as "42".
            return newValue == Int32.MinValue ? "" : newValue.ToString("D");
        }
        public static string DoubleToString(double newValue)
        {
            return DoubleToString(newValue, NFI);
        }
        public static string DoubleToString(double newValue, NumberFormatInfo nfi)
        {
            if (nfi == null) nfi = NFI;
            // E.g. 12.5 gives "12.500000" with NFI's six decimals and '.' separator.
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
            return DateToString(newValue, "yyyyMMdd");
        }
        public static string DateToString(DateTime newValue, string format)
        {
            if (format == null) format = "yyyyMMdd";
            // The null date and DateTime.MinValue both give an empty string.
            return newValue == BxCoreUtility.NULL_Date || newValue == DateTime.MinValue ? "" : newValue.ToString(format);
        }
        public static string BoolToString(bool newValue)
        {
            return newValue ? "Y" : "N";
        }

        protected static NumberFormatInfo _NFI;

        /// <summary>
        /// Created on first use with '.' as decimal separator and six decimals for the "F" format,
        /// so output does not depend on the machine's culture.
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
        #endregion

        /// <summary>
        /// StopRun and StopThread set the same abort flag as RequestAbort; RunScript checks it
        /// before the next command.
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
        /// Passes a single-step request on to the GUI.
        /// </summary>
        public void StepThread()
        {
            this.TesterGUI.Step();
        }
    }
}
