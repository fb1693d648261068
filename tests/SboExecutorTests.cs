/*
 * Runs XML scripts through TXTestScriptExecutor from end to end against the client described in
 * samples/sbo/SboClient.xml. Each run writes the script and any called scripts into a new temp
 * folder and sets the connection environment variable. It then starts the executor with "/r" and
 * reads back the exit code and the results log. The assertions compare the whole array of exit
 * code plus command statuses. In these cases a run where every command is OK exits 0, a failing
 * command makes it exit 5, and a missing script exits 99. SuiteRunTests runs a three-test suite
 * through TxTestSuite and checks its status events and log files.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BxTestLibrary;
using TXTesterLibrary;
using Xunit;

// The executor's state is static: its tests and the suite's run one at a time.
[Collection("Executor")]
public class SboExecutorTests
{
    // Points the executor's connection at the stand-in client of samples/sbo.
    public static void UseSampleClient()
    {
        // The path goes three folders up from the test assembly's folder. It sets a process-wide
        // environment variable, so it stays set for every later run in the process, including the
        // suite test.
        Environment.SetEnvironmentVariable(TXTestApplication.CONNECTION_VARIABLE, Path.Combine(Path.GetDirectoryName(typeof(SboExecutorTests).Assembly.Location), "../../../samples/sbo/SboClient.xml"));
    }

    /// <summary>
    /// Runs with no preparation and no options beyond "/r".
    /// </summary>
    static string[] Run(string commands, params string[] calledScripts)
    {
        return Run(executor => { }, new string[0], commands, calledScripts);
    }

    // Runs a script through the executor against the stand-in client of samples/sbo; gives the
    // exit code and the status of each command in the results log. {folder} in the commands is the
    // script's folder; prepare sets the executor up before it starts, options follow /r.
    static string[] Run(Action<TXTestScriptExecutor> prepare, string[] options, string commands, params string[] calledScripts)
    {
        // A random folder per run keeps called0.xml and results.xml from one run apart from those
        // of another.
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        // Called scripts are named by index, called0.xml, called1.xml and so on, and the commands
        // reach them as {folder}/calledN.xml.
        for (int i = 0; i < calledScripts.Length; i++)
            File.WriteAllText(Path.Combine(folder, "called" + i + ".xml"), "<BXTestScript>" + calledScripts[i] + "</BXTestScript>");
        string script = Path.Combine(folder, "script.xml"), log = Path.Combine(folder, "results.xml");
        // {folder} is replaced here, before the executor reads the file.
        File.WriteAllText(script, "<BXTestScript Name=\"t\">" + commands.Replace("{folder}", folder) + "</BXTestScript>");
        UseSampleClient();
        var executor = new TXTestScriptExecutor(new TXTestApplication(), new BxTestExecutorParameters(), folder);
        // This runs after construction and before Start, so a replaced TesterGUI (as in the stop
        // test) is already in place when the script runs.
        prepare(executor);
        executor.Start(new[] { script, log, "/r" }.Concat(options).ToArray(), false, TXTestScriptExecutor.SW_NONE, false, true);
        // Skip(1) drops the log root's first element. The Where filter keeps only commands that
        // have child elements, because Last() throws on an empty sequence. A failing CheckField
        // yields "CheckpointFailure", for example.
        return new[] { TXTestScriptExecutor.ExitCode.ToString() }.Concat(XDocument.Load(log).Root.Elements().Skip(1).Where(command => command.HasElements)
            .Select(command => (string)command.Elements().Last().Attribute("Status"))).ToArray();
    }

    [Fact]
    public void FieldsAreSetAndCheckedAndAWrongValueFails()
    {
        // FormType is given once, and the later commands without it still pass. Selecting
        // "Supplier" reads back as "S". The last CheckField has no Row and passes after LocateRow
        // has found the value "A1".
        Assert.Equal(new[] { "0", "OK", "OK", "OK", "OK", "OK", "OK", "OK", "OK" }, Run(@"<ActivateMenu MenuID=""2050"" />
            <SetField FormType=""139"" ItemID=""4"" Value=""C20000"" /><CheckField ItemID=""4"" Value=""C20000"" />
            <ClickField ItemID=""CardType"" SelectValue=""Supplier"" /><CheckField ItemID=""CardType"" Value=""S"" />
            <SetField ItemID=""38"" Column=""1"" Row=""2"" Value=""A1"" /><LocateRow ItemID=""38"" Column=""1"" Value=""A1"" />
            <CheckField ItemID=""38"" Column=""1"" Value=""A1"" />"));
        // "C20000" against the expected "C1" fails the check, and the run exits 5.
        Assert.Equal(new[] { "5", "OK", "OK", "CheckpointFailure" }, Run(@"<ActivateMenu MenuID=""2050"" />
            <SetField FormType=""139"" ItemID=""4"" Value=""C20000"" /><CheckField ItemID=""4"" Value=""C1"" />"));
    }

    [Fact]
    public void AFormOpensInOkModeWithItsStartValuesAndADisabledItemRefusesAValue()
    {
        // The form opens in OK mode and switches to Update after a SetField. Writing to the
        // disabled Ref item is logged as ProgramError.
        Assert.Equal(new[] { "5", "OK", "OK", "OK", "OK", "OK", "ProgramError" }, Run(@"<ActivateMenu MenuID=""2050"" />
            <CheckForm FormType=""139"" FormMode=""OK"" /><CheckField ItemID=""Ref"" Value=""R-1"" Enabled=""false"" />
            <SetField ItemID=""4"" Value=""C20000"" /><CheckForm FormType=""139"" FormMode=""Update"" /><SetField ItemID=""Ref"" Value=""R-2"" />"));
    }

    [Fact]
    public void VariablesCarryFieldValuesAndAWrongValueFails()
    {
        // Variable names carry their braces. GetFieldValue stores the field into {Read}, which
        // then matches "C30000" and not "C1".
        Assert.Equal(new[] { "5", "OK", "OK", "OK", "OK", "OK", "CheckpointFailure" }, Run(@"<ActivateMenu MenuID=""2050"" />
            <SetVariable Name=""{Customer}"" Value=""C30000"" /><SetField FormType=""139"" ItemID=""4"" Value=""{Customer}"" />
            <GetFieldValue ItemID=""4"" Variable=""{Read}"" /><CheckVariable Name=""{Read}"" Value=""C30000"" />
            <CheckVariable Name=""{Read}"" Value=""C1"" />"));
    }

    [Fact]
    public void NumberChecksHoldAtTheirBoundsAndSmallDecimalsCompare()
    {
        // The bounds are inclusive: 5 >= 5 and 5 <= 5 hold. With ValueType Decimal, "0.05" equals
        // "0.050".
        Assert.Equal(new[] { "0", "OK", "OK", "OK", "OK", "OK", "OK" }, Run(@"<SetVariable Name=""{A}"" Value=""5"" /><SetVariable Name=""{B}"" Value=""0.05"" />
            <CheckVariable Name=""{A}"" Op=""GreaterOrEqual"" Value=""5"" /><CheckVariable Name=""{A}"" Op=""LessOrEqual"" Value=""5"" />
            <CheckVariable Name=""{A}"" Op=""Less"" Value=""6"" /><CheckVariable Name=""{B}"" ValueType=""Decimal"" Value=""0.050"" />"));
        // 5 < 5 is false, so the check fails and the run exits 5.
        Assert.Equal(new[] { "5", "OK", "CheckpointFailure" }, Run(@"<SetVariable Name=""{A}"" Value=""5"" /><CheckVariable Name=""{A}"" Op=""Less"" Value=""5"" />"));
    }

    [Fact]
    public void AStopANonBooleanSkipAndAnErrorMessageFailTheScript()
    {
        // With StopRequested set, no command with children reaches the log, so the result is the
        // exit code "5" alone.
        Assert.Equal(new[] { "5" }, Run(executor => executor.TesterGUI = new DummyTesterGUI { StopRequested = true }, new string[0], @"<SetVariable Name=""{A}"" Value=""5"" />"));
        // A Skip value of "5" is not a boolean, and the command is logged as CheckpointFailure.
        Assert.Equal(new[] { "5", "OK", "CheckpointFailure" }, Run(@"<SetVariable Name=""{A}"" Value=""5"" /><CheckVariable Name=""{A}"" Skip=""5"" Value=""5"" />"));
        // Menu 2051 opens form BXPMSG. After its text item is filled and BXPBTNT is clicked, the
        // click is logged as CheckpointFailure.
        Assert.Equal(new[] { "5", "OK", "OK", "CheckpointFailure" }, Run(@"<ActivateMenu MenuID=""2051"" />
            <SetField FormType=""BXPMSG"" ItemID=""BXPEDTTE"" Value=""Posting failed"" /><ClickField ItemID=""BXPBTNT"" />"));
    }

    [Fact]
    public void MenusOpenFormsByIdAndTitleAndAnUnknownMenuFails()
    {
        // A menu is found by title or by ID; the unknown ID 9999 is logged as ScriptError.
        Assert.Equal(new[] { "5", "OK", "OK", "OK", "ScriptError" }, Run(@"<ActivateMenu MenuTitle=""Sales Order"" />
            <ActivateMenu MenuID=""2050"" /><CheckForm FormType=""139"" Instance=""1"" Visible=""true"" /><ActivateMenu MenuID=""9999"" />"));
    }

    [Fact]
    public void WaitEventFindsARaisedEventAndTimesOutOnAnother()
    {
        // ITEM_PRESSED is found because the ClickField just before it raised it. FORM_CLOSE is not
        // raised within the 300 timeout, which gives ProgramError.
        Assert.Equal(new[] { "5", "OK", "OK", "OK", "ProgramError" }, Run(@"<ActivateMenu MenuID=""2050"" />
            <ClickField FormType=""139"" ItemID=""1"" /><WaitEvent EventType=""ITEM_PRESSED"" FormType=""139"" ItemID=""1"" />
            <WaitEvent EventType=""FORM_CLOSE"" FormType=""139"" TimeOut=""300"" />"));
    }

    [Fact]
    public void StartHandsItsOptionsToTheCommandsAndEndsOnAMissingScript()
    {
        bool asked = false;
        // Every 200 ms the timer closes any open form titled "User Confirmation" and records that
        // it did, so the run cannot block on such a box. Assert.False(asked) then shows that none
        // was opened under "/r".
        var timer = new System.Windows.Forms.Timer { Interval = 200 };
        timer.Tick += (s, e) =>
        {
            foreach (var box in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().Where(f => f.Text == "User Confirmation").ToList())
            {
                asked = true;
                box.Close();
            }
        };
        timer.Start();
        Assert.Equal(new[] { "0", "OK", "OK" }, Run(@"<ActivateMenu MenuID=""2050"" /><UserConfirmation Message=""Is the receipt right?"" />
            <CheckForm FormType=""139"" Visible=""true"" />"));
        timer.Stop();
        Assert.False(asked);
        var watch = System.Diagnostics.Stopwatch.StartNew();
        // With "/m500" and two commands, the run takes at least 2 × 500 = 1000 ms.
        Assert.Equal(new[] { "0", "OK", "OK" }, Run(executor => { }, new[] { "/m500" }, @"<SetVariable Name=""{A}"" Value=""5"" /><SetVariable Name=""{B}"" Value=""6"" />"));
        Assert.True(watch.ElapsedMilliseconds >= 1000);

        // The script file does not exist, so the executor ends with exit code 99. No log is read
        // here.
        new TXTestScriptExecutor(new TXTestApplication(), new BxTestExecutorParameters(), ".").Start(new[] { "nosuch.xml", "results.xml", "/r" }, false, TXTestScriptExecutor.SW_NONE, false, true);
        Assert.Equal(99, TXTestScriptExecutor.ExitCode);
    }

    [Fact]
    public void CalledScriptActsOnTheSameClient()
    {
        // The called script writes C40000 and the caller reads it back, so both scripts act on the
        // same client.
        Assert.Equal(new[] { "0", "OK", "OK", "OK", "OK" }, Run(@"<ActivateMenu MenuID=""2050"" /><Call Path=""{folder}/called0.xml"" />
            <CheckField FormType=""139"" ItemID=""4"" Value=""C40000"" />", @"<SetField FormType=""139"" ItemID=""4"" Value=""C40000"" />"));
        // The check inside the called script fails, and the run exits 5.
        Assert.Equal(new[] { "5", "OK", "ScriptError", "CheckpointFailure" }, Run(@"<ActivateMenu MenuID=""2050"" /><Call Path=""{folder}/called0.xml"" />
            <CheckForm FormType=""139"" />", @"<CheckField FormType=""139"" ItemID=""4"" Value=""C1"" />"));
    }
}

/// <summary>
/// Sharing the "Executor" collection name makes xUnit run this class one test at a time with the
/// executor tests.
/// </summary>
[Collection("Executor")]
public class SuiteRunTests
{
    [Fact]
    public void SuiteRunsScriptsThroughTheExecutorAndReportsEachResult()
    {
        // One group holds two script tests and a WinForms test whose WinTest runs add.xml in
        // sampleapp.exe.
        string suiteFile = RunnerTests.WriteSuite(@"<TestSuite><TestGroup Name=""Sales"">
            <Test Name=""Pass"" Filename=""pass.xml"" /><Test Name=""Fail"" Filename=""fail.xml"" />
            <Test Name=""Win"" WinFormApplicationId=""sampleapp.exe""><WinTest Filename=""add.xml"" /></Test></TestGroup></TestSuite>");
        string folder = Path.GetDirectoryName(suiteFile);
        // The WinForms test needs sampleapp.exe in the suite's folder.
        File.Copy(Path.Combine(Path.GetDirectoryName(typeof(SuiteRunTests).Assembly.Location), "sampleapp.exe"), Path.Combine(folder, "sampleapp.exe"));
        File.WriteAllText(Path.Combine(folder, "add.xml"), @"<BXTestScript><SetField ItemID=""tbA"" Value=""2"" /><CheckField ItemID=""tbA"" Value=""2"" /></BXTestScript>");
        File.WriteAllText(Path.Combine(folder, "pass.xml"), @"<BXTestScript><ActivateMenu MenuID=""2050"" /></BXTestScript>");
        // Menu 9999 fails, so this script makes the "Fail" test report an error.
        File.WriteAllText(Path.Combine(folder, "fail.xml"), @"<BXTestScript><ActivateMenu MenuID=""9999"" /></BXTestScript>");
        SboExecutorTests.UseSampleClient();
        var suite = new TxTestSuiteLib.TxTestSuite();
        suite.Load(suiteFile);
        var events = new System.Collections.Generic.List<string>();
        // Each event is recorded as its type plus the test name; an event with no test, such as
        // "runEnded", is recorded as the type alone.
        suite.LogStatusHandler += (test, type, message) => events.Add(type + (test == null ? "" : " " + test.Name));
        // The tests of every group are flattened into one list and run in order.
        suite.Run(suite.TestItems.OfType<TxTestSuiteScript.TestSuiteTestGroup>().SelectMany(g => g.Items.OfType<TxTestSuiteScript.TestSuiteTestGroupTest>()).ToList());
        Assert.Equal(new[] { "run Pass", "success Pass", "run Fail", "error Fail", "run Win", "success Win", "runEnded" }, events);
        // ElementAt(1) is the "Fail" test; its log file exists even though the test failed.
        Assert.True(File.Exists(suite.GetTestLogFilenameWithPath(suite.TestItems.OfType<TxTestSuiteScript.TestSuiteTestGroup>().First().Items.OfType<TxTestSuiteScript.TestSuiteTestGroupTest>().ElementAt(1))));
        // The WinTest writes its log as add.log.xml beside add.xml.
        Assert.True(File.Exists(Path.Combine(folder, "add.log.xml")));
        Assert.Equal("SBODEMO", suite.GetSBOConnectedDatabaseName());
    }
}
