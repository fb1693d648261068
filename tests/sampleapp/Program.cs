/*
 * Test data: a small WinForms program for the WinForms executor's scripts (tests and the README
 * example). It adds two numbers; each sum is a row of the list lvSums, whose accessible name
 * holds the rows as XML, and the repeater buttons select a row into tbSelected.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace SampleApp
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var form = new Form { Name = "fAdd", Text = "Add", Width = 320, Height = 260 };
            var tbA = new TextBox { Name = "tbA", Top = 10 };
            var tbB = new TextBox { Name = "tbB", Top = 40 };
            var tbSum = new TextBox { Name = "tbSum", Top = 100, ReadOnly = true };
            var cbLocked = new CheckBox { Name = "cbLocked", Top = 130, Text = "Locked" };
            var lvSums = new Label { Name = "lvSums", Top = 160, AccessibleName = "<rows />" };
            var tbSelected = new TextBox { Name = "tbSelected", Top = 190 };
            var btAdd = new Button { Name = "btAdd", Top = 70, Text = "Add" };
            var btFirst = new Button { Name = "btDataRepeaterSelectFirst", Left = 150, Top = 190, Width = 40, Text = "|<" };
            var btDown = new Button { Name = "btDataRepeaterMoveDown", Left = 200, Top = 190, Width = 40, Text = "v" };
            int row = 0, rows = 0;
            btAdd.Click += (s, e) =>
            {
                tbSum.Text = (decimal.Parse(tbA.Text) + decimal.Parse(tbB.Text)).ToString();
                rows++;
                lvSums.AccessibleName = lvSums.AccessibleName.Replace("<rows />", "<rows></rows>").Replace("</rows>",
                    "<r><A>" + tbA.Text + "</A><B>" + tbB.Text + "</B><Sum>" + tbSum.Text + "</Sum></r></rows>");
            };
            cbLocked.CheckedChanged += (s, e) => btAdd.Enabled = !cbLocked.Checked;
            EventHandler select = (s, e) => tbSelected.Text = rows == 0 ? "" : System.Xml.Linq.XElement.Parse(lvSums.AccessibleName).Elements().ElementAt(row - 1).Element("Sum").Value;
            btFirst.Click += (s, e) => { row = 1; select(s, e); };
            btDown.Click += (s, e) => { row = Math.Min(row + 1, rows); select(s, e); };
            form.Controls.AddRange(new Control[] { tbA, tbB, btAdd, tbSum, cbLocked, lvSums, tbSelected, btFirst, btDown });
            form.AcceptButton = btAdd;
            Application.Run(form);
        }
    }
}
