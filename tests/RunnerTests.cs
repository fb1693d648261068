/*
 * Drives the test runner's WinForms forms inside the test process. A suite file written to a temp
 * folder is loaded into RunnerForm, and its private tree, set box, menu item and suite are read
 * through reflection by field name. The preferences test steps through a modal dialog with a
 * WinForms timer. BackupTests checks that listing backups without a database server fails but
 * keeps the file name shown. The assembly attribute turns off parallel runs for every test
 * collection.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TxTestRunner;
using TxTestSuiteLib;
using Xunit;

// Forms under Mono draw through libgdiplus, which is not thread-safe: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RunnerTests
{
    /// <summary>
    /// Order has no Name and shows as its file name without the extension; Calc's Sets has a space
    /// after the comma, yet its set comes out as win.
    /// </summary>
    public const string SuiteXml = @"<TestSuite>
  <TestGroup Name=""Sales""><Test Filename=""Order.xml"" Sets=""smoke"" /><Test Name=""Invoice"" Filename=""Invoice.xml"" /></TestGroup>
  <TestGroup Name=""Desktop""><Test Name=""Calc"" WinFormApplicationId=""Calc.exe"" Sets=""smoke, win""><WinTest Filename=""Add.xml"" /></Test></TestGroup>
</TestSuite>";

    public static string WriteSuite(string xml)
    {
        // Each call makes its own random folder, so suites from different tests never share a
        // file.
        string folder = Path.Combine(Path.GetTempPath(), "Suite" + Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        string file = Path.Combine(folder, "suite.xml");
        File.WriteAllText(file, xml);
        return file;
    }

    static T Field<T>(object form, string name)
    {
        // Reads a private instance field of RunnerForm by name; a renamed field makes GetField
        // return null, and this line then throws NullReferenceException.
        return (T)typeof(RunnerForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    [Fact]
    public void SuiteOnCommandLineShowsTestsAndSetChecksItsTests()
    {
        using (var form = new RunnerForm(new[] { WriteSuite(SuiteXml) }))
        {
            TreeView tree = Field<TreeView>(form, "myTestTree");
            Assert.Equal(new[] { "Sales", "Desktop" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal(new[] { "Order", "Invoice" }, tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal("Calc", tree.Nodes[1].Nodes[0].Text);
            Assert.Equal("Add", tree.Nodes[1].Nodes[0].Nodes[0].Text);

            ToolStripComboBox sets = Field<ToolStripComboBox>(form, "mySetComboBox");
            // An empty entry comes first, then each set once in the order first seen: smoke from
            // Order, win from Calc.
            Assert.Equal(new object[] { "", "smoke", "win" }, sets.Items.Cast<object>());
            // Selecting smoke checks Order and Calc, which carry it, and leaves Invoice unchecked.
            sets.SelectedIndex = 1;
            Assert.True(tree.Nodes[0].Nodes[0].Checked);
            Assert.False(tree.Nodes[0].Nodes[1].Checked);
            Assert.True(tree.Nodes[1].Nodes[0].Checked);
        }
    }

    [Fact]
    public void PreferencesRejectAnEmptyBackupNameAndStoreTheChosenOptionsOnOk()
    {
        bool messageShown = false, stayedOpen = false;
        // A WinForms timer ticks on the UI thread, so it keeps firing while the modal dialog runs
        // its own message loop.
        var timer = new Timer { Interval = 200 };
        int step = 0;
        timer.Tick += (s, e) =>
        {
            Form prefs = Application.OpenForms.OfType<PreferencesForm>().FirstOrDefault();
            Form message = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is PreferencesForm) && !(f is RunnerForm));
            if (prefs == null) return;
            if (step == 0)
            {
                ((CheckBox)prefs.Controls.Find("myDBBackupCheckBox", true)[0]).Checked = true;
                prefs.Controls.Find("myDBBackupFileNameTextBox", true)[0].Text = "";
                step = 1;
                // BeginInvoke posts the click so that it runs after this tick returns, not inside
                // the tick handler.
                prefs.BeginInvoke((MethodInvoker)((Button)prefs.Controls.Find("myOKButton", true)[0]).PerformClick);
            }
            else if (step == 1 && message != null)
            {
                messageShown = true;
                step = 2;
                message.Close();
            }
            else if (step == 2 && message == null)
            {
                // The dialog must still be visible after the message closes, which shows that OK
                // with an empty backup name did not close it.
                stayedOpen = prefs.Visible;
                ((CheckBox)prefs.Controls.Find("myDBBackupCheckBox", true)[0]).Checked = false;
                ((CheckBox)prefs.Controls.Find("myDisableUserConfirmationsCheckbox", true)[0]).Checked = true;
                // The second OK, with backup off and confirmations disabled, is expected to close
                // the dialog and let PerformClick below return.
                step = 3;
                prefs.BeginInvoke((MethodInvoker)((Button)prefs.Controls.Find("myOKButton", true)[0]).PerformClick);
            }
        };
        try
        {
            using (var form = new RunnerForm(new[] { WriteSuite(SuiteXml) }))
            {
                timer.Start();
                // Returns only once the timer's steps have closed the dialog, after which the
                // flags set by the ticks are checked.
                Field<ToolStripMenuItem>(form, "preferencesToolStripMenuItem").PerformClick();
                timer.Stop();
                Assert.True(messageShown);
                Assert.True(stayedOpen);
                // SetSuiteProperties copies the stored options onto the suite, and the asserts
                // read them back from it.
                typeof(RunnerForm).GetMethod("SetSuiteProperties", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
                Assert.True(Field<TxTestSuite>(form, "mySuite").DisableUserConfirmations);
                Assert.False(Field<TxTestSuite>(form, "mySuite").AutomaticBackupEnabled);
            }
        }
        finally
        {
            // Reload reads the settings back from storage, so the values this test set in memory
            // do not reach later tests.
            var settings = (System.Configuration.ApplicationSettingsBase)typeof(RunnerForm).Assembly
                .GetType("TxTestRunner.Properties.Settings").GetProperty("Default").GetValue(null);
            settings.Reload();
        }
    }
}

public class BackupTests
{
    [Fact]
    public void ListingBackupsWithoutSqlServerReportsTheFailedConnection()
    {
        using (var form = new ManageBackupsForm())
        {
            form.DatabaseName = "SBODEMO";
            // No SQL Server is reachable, so LoadList throws, and the file name it was given must
            // still be in the text box afterward.
            Assert.ThrowsAny<System.Exception>(() => form.LoadList("/tmp/auto.bak"));
            Assert.Equal("/tmp/auto.bak", form.Controls.Find("myBackupFilenameText", true)[0].Text);
        }
    }
}
