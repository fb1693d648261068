/*
 * Builds a fixed-size About dialog that shows the runner's assembly version and a one-line
 * description. It has a single OK button that closes it.
 */
using System.Reflection;
using System.Windows.Forms;

namespace TxTestRunner
{
    /// <summary>
    /// Help > About: the program's name and version.
    /// </summary>
    public class AboutBox : Form
    {
        public AboutBox()
        {
            Text = "About TxTestRunner";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new System.Drawing.Size(300, 100);
            // The version comes from the executing assembly, so it always matches the build of the
            // runner itself.
            Controls.Add(new Label { Text = "TxTestRunner " + Assembly.GetExecutingAssembly().GetName().Version + "\nRuns test suites of XML test scripts.", Left = 12, Top = 12, Width = 276, Height = 40 });
            // Because the button has a DialogResult, clicking it closes the form when it is shown
            // with ShowDialog. AcceptButton makes Enter do the same.
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 213, Top = 65 };
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }
}
