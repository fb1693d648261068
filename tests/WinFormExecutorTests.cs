/*
 * Drives TXTesterLibraryWinForm's executor against sampleapp.exe, which is copied into a new temp
 * folder for each run. The script is passed with /file:, followed by the log path, the program
 * with /executable:, and "/r". The executor's exit code and the log are read back as in the SBO
 * tests. Unlike those tests, every command after the log's first element is kept, and a command
 * with no children gives null. The last test passes a folder of scripts and checks that each
 * script gets its own log in a chosen folder.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TXTesterLibraryWinForm;
using Xunit;

/// <summary>
/// The shared collection name keeps these tests from running in parallel with the SBO executor
/// tests.
/// </summary>
[Collection("Executor")]
public class WinFormExecutorTests
{
    // A new folder holding the test program of tests/sampleapp. Its name has capitals, as file
    // names are case-sensitive here.
    static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "Tests" + Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        File.Copy(Path.Combine(Path.GetDirectoryName(typeof(WinFormExecutorTests).Assembly.Location), "sampleapp.exe"), Path.Combine(folder, "sampleapp.exe"));
        return folder;
    }

    // Runs a script through the WinForms executor against the test program; gives the exit code
    // and the status of each command in the log.
    static string[] Run(string commands, string calledScript = null)
    {
        string folder = NewFolder();
        // called.xml is written only when a called script is given; commands reach it as
        // {folder}/called.xml.
        if (calledScript != null)
            File.WriteAllText(Path.Combine(folder, "called.xml"), "<BXTestScript>" + calledScript + "</BXTestScript>");
        string script = Path.Combine(folder, "script.xml"), log = Path.Combine(folder, "script.log.xml");
        File.WriteAllText(script, "<BXTestScript Name=\"t\">" + commands.Replace("{folder}", folder) + "</BXTestScript>");
        // Besides the application, the constructor takes no arguments here. The script and program
        // are marked with the /file: and /executable: prefixes.
        new TXTestScriptExecutor(new TXTestApplication()).Start(new[] { "/file:" + script, log, "/executable:" + Path.Combine(folder, "sampleapp.exe"), "/r" }, false, 0, false, true);
        // LastOrDefault and ?. turn a command without children into null instead of throwing,
        // which is why some expected arrays hold null.
        return new[] { TXTestScriptExecutor.ExitCode.ToString() }.Concat(XDocument.Load(log).Root.Elements().Skip(1)
            .Select(command => (string)command.Elements().LastOrDefault()?.Attribute("Status"))).ToArray();
    }

    [Fact]
    public void FieldsAreSetClickedAndCheckedAndAWrongValueFails()
    {
        // btAdd puts 2 + 3 = 5 into tbSum. Checking cbLocked disables btAdd, whose value is its
        // text "Add".
        Assert.Equal(new[] { "0", "OK", "OK", "OK", "OK", "OK", "OK" }, Run(@"<SetField ItemID=""tbA"" Value=""2"" />
            <SetField ItemID=""tbB"" Value=""3"" /><ClickField ItemID=""btAdd"" /><CheckField ItemID=""tbSum"" Value=""5"" />
            <SetField ItemID=""cbLocked"" Value=""Y"" /><CheckField ItemID=""btAdd"" Value=""Add"" Enabled=""false"" />"));
        // As a Decimal, "0.05" equals "0.050".
        Assert.Equal(new[] { "0", "OK", "OK" }, Run(@"<SetField ItemID=""tbA"" Value=""0.05"" /><CheckField ItemID=""tbA"" ValueType=""Decimal"" Value=""0.050"" />"));
        // The sum 5 does not match 6, so the check fails and the run exits 5.
        Assert.Equal(new[] { "5", "OK", "OK", "OK", "CheckpointFailure" }, Run(@"<SetField ItemID=""tbA"" Value=""2"" />
            <SetField ItemID=""tbB"" Value=""3"" /><ClickField ItemID=""btAdd"" /><CheckField ItemID=""tbSum"" Value=""6"" />"));
    }

    [Fact]
    public void TextAndKeysGoToTheFocusedControl()
    {
        // TAB moves from tbA to tbB, the next control added to the form. ENTER presses the form's
        // AcceptButton btAdd, giving 4 + 6 = 10.
        Assert.Equal(new[] { "0", "OK", "OK", "OK" }, Run(@"<ClickField ItemID=""tbA"" /><SendText Text=""4{TAB}6{ENTER}"" />
            <CheckField ItemID=""tbSum"" Value=""10"" />"));
    }

    [Fact]
    public void RowsAreLocatedReadAndClickedAndAMissingRowFails()
    {
        // Two adds make the rows 4+6=10 and 1+6=7. LocateRow finds Sum 7, whose A column is 1. Row
        // 1 selects 10 and Row 0 selects 7. No row has Sum 8, so the last command fails and the
        // run exits 5.
        Assert.Equal(new[] { "5", "OK", "OK", "OK", "OK", "OK", "OK", "OK", "OK", "OK", "OK", "OK", "CheckpointFailure" }, Run(@"
            <SetField ItemID=""tbA"" Value=""4"" /><SetField ItemID=""tbB"" Value=""6"" /><ClickField ItemID=""btAdd"" />
            <SetField ItemID=""tbA"" Value=""1"" /><ClickField ItemID=""btAdd"" />
            <LocateRow ItemID=""lvSums"" Column=""Sum"" Value=""7"" /><CheckField ItemID=""lvSums"" Column=""A"" ValueType=""ListView"" Value=""1"" />
            <ClickField ItemID=""lvSums"" Row=""1"" /><CheckField ItemID=""tbSelected"" Value=""10"" />
            <ClickField ItemID=""lvSums"" Row=""0"" /><CheckField ItemID=""tbSelected"" Value=""7"" />
            <LocateRow ItemID=""lvSums"" Column=""Sum"" Value=""8"" />"));
    }

    [Fact]
    public void VariablesCarryValuesIntoCalledScriptsAndAMissingItemFails()
    {
        // {Read} gets 8 from tbA and carries it into the called script, which writes tbB. tbNone
        // does not exist, which gives ScriptError.
        Assert.Equal(new[] { "5", "OK", "OK", "OK", "OK", "OK", null, "OK", "ScriptError" }, Run(@"
            <SetVariable Name=""{A}"" Value=""8"" /><SetField ItemID=""tbA"" Value=""{A}"" /><GetFieldValue ItemID=""tbA"" Variable=""{Read}"" />
            <Call Path=""{folder}/called.xml"" /><CheckField ItemID=""tbB"" Value=""8"" /><SetField ItemID=""tbNone"" Value=""1"" />",
            @"<SetField ItemID=""tbB"" Value=""{Read}"" />"));
        // A plain name is replaced where it follows $ only; a failed called script fails the Call.
        Assert.Equal(new[] { "5", "OK", "OK", "ScriptError", "OK", "CheckpointFailure", null }, Run(@"<SetVariable Name=""A"" Value=""x"" />
            <SetField ItemID=""tbA"" Value=""A-$A"" /><Call Path=""{folder}/called.xml"" /><SetField ItemID=""tbB"" Value=""1"" />",
            @"<CheckField ItemID=""tbA"" Value=""A-x"" /><CheckField ItemID=""tbA"" Value=""B"" />"));
    }

    [Fact]
    public void ADirectoryOfScriptsIsLoggedScriptByScriptInTheChosenFolder()
    {
        string folder = NewFolder(), scripts = Path.Combine(folder, "Scripts"), logs = Path.Combine(folder, "Logs");
        Directory.CreateDirectory(scripts);
        File.WriteAllText(Path.Combine(scripts, "a.xml"), @"<BXTestScript><SetField ItemID=""tbA"" Value=""2"" /></BXTestScript>");
        File.WriteAllText(Path.Combine(scripts, "b.xml"), @"<BXTestScript><SetField ItemID=""tbB"" Value=""3"" /></BXTestScript>");
        // When /file: names a folder, the second argument is taken as the folder for the logs.
        new TXTestScriptExecutor(new TXTestApplication()).Start(new[] { "/file:" + scripts, logs, "/executable:" + Path.Combine(folder, "sampleapp.exe"), "/r" }, false, 0, false, true);
        Assert.Equal(0, TXTestScriptExecutor.ExitCode);
        // b.xml's log is named b.log.xml and holds its single command, on tbB.
        Assert.Equal(new[] { "tbB" }, XDocument.Load(Path.Combine(logs, "b.log.xml")).Root.Elements().Skip(1).Select(command => (string)command.Attribute("ItemID")));
    }
}
