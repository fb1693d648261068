using System.Collections.Generic;
using TxTestSuiteScript;

namespace TxTestSuiteLib
{
    /// <summary>
    /// The SQL Server the executors back up to and read from.
    /// </summary>
    public class TxDatabaseConnectionParams
    {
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
        protected volatile bool myAbortRequested;

        public bool UseInteractiveTestRunner { get; set; }
        public bool CreateMoviesForVideoTests { get; set; }
        public bool VoiceInMovies { get; set; }
        public string VoiceSelectionForMovies { get; set; }
        public bool DisableUserConfirmations { get; set; }
        public bool AutomaticBackupEnabled { get; set; }
        public string AutomaticBackupFilename { get; set; }
        public bool AutomaticBackupFullBackup { get; set; }
        public TxDatabaseConnectionParams DatabaseConnectionParams { get; } = new TxDatabaseConnectionParams();

        public void Run(List<TestSuiteTestGroupTest> tests)
        {
            myAbortRequested = false;
            foreach (TestSuiteTestGroupTest test in GetTests())
            {
                if (!tests.Contains(test))
                    continue;
                if (myAbortRequested)
                    break;
                Log(test, TxTestMessageTypeEnum.run, test.Name ?? test.Filename);
                string message;
                bool success = RunTest(test, out message);
                Log(test, success ? TxTestMessageTypeEnum.success : TxTestMessageTypeEnum.error, message);
            }
            Log(null, myAbortRequested ? TxTestMessageTypeEnum.runAborted : TxTestMessageTypeEnum.runEnded, "");
        }

        public void AbortRun()
        {
            myAbortRequested = true;
        }

        public void StopCurrentlyRunningCommand()
        {
        }

        public string GetSBOConnectedDatabaseName()
        {
            return null;
        }

        protected bool RunTest(TestSuiteTestGroupTest test, out string message)
        {
            message = "No executor is built for this test.";
            return false;
        }
    }
}
