/*
 * Loads a test-suite XML file through XmlSerializer and exposes its groups, tests and set names.
 * It resolves each script and log path against the suite file's folder and forwards status
 * messages to LogStatusHandler subscribers. Load must come first: until it succeeds, mySuite is
 * null and the members that read it throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using TxTestSuiteScript;

namespace TxTestSuiteLib
{
    /// <summary>
    /// Run sends run before each test, success or error after it, and exactly one runEnded or
    /// runAborted when the loop ends.
    /// </summary>
    public enum TxTestMessageTypeEnum
    {
        log,
        run,
        success,
        error,
        message,
        runEnded,
        runAborted
    }

    /// <summary>
    /// The test is null for the end-of-run message.
    /// </summary>
    public delegate void TxTestLogStatusHandler(TestSuiteTestGroupTest test, TxTestMessageTypeEnum mtype, string message);

    /// <summary>
    /// A loaded test suite file. File names in the suite are relative to the suite file's folder.
    /// </summary>
    public partial class TxTestSuite
    {
        protected TestSuite mySuite;
        /// <summary>
        /// Kept as a full path so that test paths do not depend on later changes of the current
        /// directory.
        /// </summary>
        protected string mySuiteFilename;

        public event TxTestLogStatusHandler LogStatusHandler;

        /// <summary>
        /// A suite file without groups deserializes Items as null, which is returned here as an
        /// empty array.
        /// </summary>
        public object[] TestItems
        {
            get { return mySuite.Items ?? new object[0]; }
        }

        /// <summary>
        /// The names of all sets the tests belong to, in the order they first appear.
        /// </summary>
        public List<string> SetNames
        {
            // Example: tests with Sets "smoke, nightly" and "nightly regress" give smoke, nightly,
            // regress.
            get { return GetTests().SelectMany(GetSets).Distinct().ToList(); }
        }

        public void Load(string filename)
        {
            // mySuite and the file name are replaced only after deserialization succeeds, so a
            // failing Load keeps the previous suite.
            using (var stream = File.OpenRead(filename))
                mySuite = (TestSuite)new XmlSerializer(typeof(TestSuite)).Deserialize(stream);
            mySuiteFilename = Path.GetFullPath(filename);
        }

        /// <summary>
        /// Both null and "" count as empty. Whitespace does not.
        /// </summary>
        public static bool IsEmpty(string text)
        {
            return string.IsNullOrEmpty(text);
        }

        /// <summary>
        /// Matching is exact and case-sensitive. An unknown set name gives an empty list.
        /// </summary>
        public List<TestSuiteTestGroupTest> GetTestNodesForSet(string setName)
        {
            return GetTests().Where(test => GetSets(test).Contains(setName)).ToList();
        }

        public string GetTestFilenameWithPath(string filename)
        {
            // When filename is already rooted, Path.Combine returns it unchanged.
            return Path.Combine(Path.GetDirectoryName(mySuiteFilename), filename);
        }

        public string GetTestLogFilenameWithPath(TestSuiteTestGroupTest test)
        {
            return GetLogFilename(test.Filename);
        }

        public string GetTestLogFilenameWithPath(TestSuiteTestGroupTestWinTest test)
        {
            return GetLogFilename(test.Filename);
        }

        /// <summary>
        /// The log of a script lands beside it: "Orders\Order.xml" logs to "Orders\Order.log.xml".
        /// </summary>
        protected string GetLogFilename(string filename)
        {
            return Path.ChangeExtension(GetTestFilenameWithPath(filename), ".log.xml");
        }

        protected IEnumerable<TestSuiteTestGroupTest> GetTests()
        {
            // Yields the tests group by group in file order. A group without tests adds nothing.
            return TestItems.OfType<TestSuiteTestGroup>().SelectMany(group => (group.Items ?? new object[0]).OfType<TestSuiteTestGroupTest>());
        }

        protected static IEnumerable<string> GetSets(TestSuiteTestGroupTest test)
        {
            // "smoke, nightly" splits into "smoke", "", "nightly", and RemoveEmptyEntries drops
            // the empty entry. A null Sets yields no sets.
            return (test.Sets ?? "").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        protected void Log(TestSuiteTestGroupTest test, TxTestMessageTypeEnum mtype, string message)
        {
            // With no subscribers, the message is dropped.
            LogStatusHandler?.Invoke(test, mtype, message);
        }
    }
}
