/*
 * Runs a chosen subset of the suite's tests. Run walks the suite in order and hands each test to
 * RunTest, which picks the script executor or the WinForms executor. Each executor gets a command
 * line built by GetOptions, and the failure text is read back from the log it wrote. The caller
 * sets the option properties and DatabaseConnectionParams before Run. AbortRun sets a flag that is
 * checked between tests and between WinTest scripts, and it also asks both executors to abort.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BxTestLibrary;
using TXTesterLibrary;
using TxTestSuiteScript;
using WinFormExecutor = TXTesterLibraryWinForm.TXTestScriptExecutor;

namespace TxTestSuiteLib
{
    /// <summary>
    /// The SQL Server the executors back up to and read from.
    /// </summary>
    public class TxDatabaseConnectionParams
    {
        /// <summary>
        /// When true, GetOptions passes only "Y" for the connection and leaves out Username and
        /// Password.
        /// </summary>
        public bool UseTrustedConnection { get; set; }
        public string ServerName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// The running half of the suite: runs the given tests in suite order and reports each through
    /// LogStatusHandler.
    /// </summary>
    public partial class TxTestSuite
    {
        /// <summary>
        /// Volatile so that a write from AbortRun on another thread is seen by the running loop.
        /// </summary>
        protected volatile bool myAbortRequested;
        /// <summary>
        /// Replaced by every script run. GetSBOConnectedDatabaseName starts one only when none
        /// exists yet.
        /// </summary>
        protected TXTestApplication myApplication;

        public bool UseInteractiveTestRunner { get; set; }
        public bool CreateMoviesForVideoTests { get; set; }
        public bool VoiceInMovies { get; set; }
        public string VoiceSelectionForMovies { get; set; }
        public bool DisableUserConfirmations { get; set; }
        public bool AutomaticBackupEnabled { get; set; }
        public string AutomaticBackupFilename { get; set; }
        public bool AutomaticBackupFullBackup { get; set; }
        /// <summary>
        /// One instance for the suite's lifetime. Callers fill in its properties rather than
        /// replacing it.
        /// </summary>
        public TxDatabaseConnectionParams DatabaseConnectionParams { get; } = new TxDatabaseConnectionParams();

        /// <summary>
        /// Tests run in suite order, not in the order of the list. Contains compares references, so
        /// the list must hold this suite's own objects, such as those from GetTestNodesForSet. A
        /// test listed twice still runs once.
        /// </summary>
        public void Run(List<TestSuiteTestGroupTest> tests)
        {
            // Cleared first, so an abort from an earlier run does not stop this one.
            myAbortRequested = false;
            foreach (TestSuiteTestGroupTest test in GetTests())
            {
                if (!tests.Contains(test))
                    continue;
                if (myAbortRequested)
                    break;
                // Reports the Name, falling back to the Filename only when Name is null.
                Log(test, TxTestMessageTypeEnum.run, test.Name ?? test.Filename);
                string message;
                bool success = RunTest(test, out message);
                Log(test, success ? TxTestMessageTypeEnum.success : TxTestMessageTypeEnum.error, message);
            }
            // Sent once after the loop, whether it finished or broke on abort.
            Log(null, myAbortRequested ? TxTestMessageTypeEnum.runAborted : TxTestMessageTypeEnum.runEnded, "");
        }

        public void AbortRun()
        {
            // The flag stops Run before the next test. The two static calls ask the executors to
            // abort the script in progress.
            myAbortRequested = true;
            TXTestScriptExecutor.RequestAbort();
            WinFormExecutor.RequestAbort();
        }

        public void StopCurrentlyRunningCommand()
        {
            // Does not set myAbortRequested, so Run goes on with the next test after this one
            // returns.
            TXTestScriptExecutor.StopRun();
            WinFormExecutor.StopRun();
        }

        /// <summary>The database of the business application the executor is (or would be) connected to.</summary>
        public string GetSBOConnectedDatabaseName()
        {
            if (myApplication == null)
            {
                // The application is created and run here only if no script has run yet. Later,
                // RunScript replaces it.
                myApplication = new TXTestApplication();
                myApplication.Run();
            }
            return myApplication.DatabaseName;
        }

        protected bool RunTest(TestSuiteTestGroupTest test, out string message)
        {
            // Filename takes precedence: a test that has both Filename and WinFormApplicationId
            // runs only the script, and a test with neither fails.
            if (!IsEmpty(test.Filename))
                return RunScript(test, out message);
            if (!IsEmpty(test.WinFormApplicationId))
                return RunWinTests(test, out message);
            message = "No executor is built for this test.";
            return false;
        }

        /// <summary>
        /// Runs a script of the business-application executor with the suite's options as its
        /// command-line options; the message is the failed command's status.
        /// </summary>
        protected bool RunScript(TestSuiteTestGroupTest test, out string message)
        {
            // The log is written beside the script with the extension ".log.xml".
            string script = GetTestFilenameWithPath(test.Filename), log = GetTestLogFilenameWithPath(test);
            var args = new List<string> { script, log };
            args.AddRange(GetOptions(test));

            // Each script gets a fresh application. It stays in myApplication, so
            // GetSBOConnectedDatabaseName reports this run's database afterwards.
            myApplication = new TXTestApplication();
            var executor = new TXTestScriptExecutor(myApplication, new BxTestExecutorParameters(), Path.GetDirectoryName(script));
            executor.DisposeTestApplication = false;
            // The result is taken from the static ExitCode, which is read after Start returns.
            executor.Start(args.ToArray(), UseInteractiveTestRunner, TXTestScriptExecutor.SW_NONE, false, true);
            // Read even on success; a log without a failing status gives "".
            message = GetFailureMessage(log);
            return TXTestScriptExecutor.ExitCode == 0;
        }

        /// <summary>
        /// Runs each WinTest script of a WinForm test through the WinForms executor against the
        /// test's program; the test fails when one of them fails.
        /// </summary>
        protected bool RunWinTests(TestSuiteTestGroupTest test, out string message)
        {
            bool success = true;
            message = "";
            // Only WinTest items run here; WebTest items are ignored. A test with no WinTest items
            // succeeds with an empty message.
            foreach (TestSuiteTestGroupTestWinTest winTest in (test.Items ?? new object[0]).OfType<TestSuiteTestGroupTestWinTest>())
            {
                // On abort, the test fails, and message keeps whatever the earlier scripts left.
                if (myAbortRequested)
                    return false;
                string script = GetTestFilenameWithPath(winTest.Filename), log = GetTestLogFilenameWithPath(winTest);
                // The program's path is resolved against the suite folder, like the scripts.
                var args = new List<string> { script, log, "/executable:" + GetTestFilenameWithPath(test.WinFormApplicationId) };
                args.AddRange(GetOptions(test));
                new WinFormExecutor(new TXTesterLibraryWinForm.TXTestApplication()).Start(args.ToArray(), UseInteractiveTestRunner, 0, false, true, new List<string> { script });
                if (WinFormExecutor.ExitCode != 0)
                {
                    // The loop continues with the remaining scripts. message ends up holding the
                    // last failing script's text.
                    success = false;
                    message = GetFailureMessage(log);
                }
            }
            return success;
        }

        /// <summary>The suite's options as the executors' command-line options.</summary>
        protected List<string> GetOptions(TestSuiteTestGroupTest test)
        {
            // "/r" always comes first, and the connection option always comes last.
            var args = new List<string> { "/r" };
            if (CreateMoviesForVideoTests && test.Video)
            {
                args.Add("/movie");
                if (VoiceInMovies)
                    args.Add(IsEmpty(VoiceSelectionForMovies) ? "/voice" : "/voice:" + VoiceSelectionForMovies);
            }
            if (DisableUserConfirmations)
                args.Add("/disableuserconfirmations");
            // A backup option is added only when backups are enabled and a file name is set. The
            // full-backup flag chooses between "/fullbackup:" and "/autobackup:".
            if (AutomaticBackupEnabled && !IsEmpty(AutomaticBackupFilename))
                args.Add((AutomaticBackupFullBackup ? "/fullbackup:" : "/autobackup:") + AutomaticBackupFilename);
            // Passes "Y" for a trusted connection. Otherwise it passes "N", the user name and the
            // password, each separated by "###".
            args.Add("/connectionstring:" + (DatabaseConnectionParams.UseTrustedConnection ? "Y" : "N###" + DatabaseConnectionParams.Username + "###" + DatabaseConnectionParams.Password));
            return args;
        }

        /// <summary>The status and text of the last command that failed, read from the log the executor wrote.</summary>
        protected static string GetFailureMessage(string log)
        {
            string message = "";
            // A missing log leaves the message empty.
            if (File.Exists(log))
                foreach (XElement status in XDocument.Load(log).Descendants(XName.Get("ExecutionStatus", BXTestScript.Xsd)))
                    if ((string)status.Attribute("Status") != "OK" && status.Attribute("Text") != null)
                        message = (string)status.Attribute("Status") + ": " + (string)status.Attribute("Text");
            return message;
        }
    }
}
