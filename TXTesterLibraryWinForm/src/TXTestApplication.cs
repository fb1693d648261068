/*
 * The program under test as the WinForms executor sees it: the attached program and the window
 * commands act on, the keyboard, and the database the scripts query; the tester window of a run
 * without one; what a command addresses (TXTestCommandContext, TxUIItem) and the LocateRow
 * condition.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using BxLibCore;
using BxTestLibrary;
using White.Core.UIItems;
using White.Core.UIItems.Finders;
using White.Core.UIItems.WindowItems;
using White.Core.WindowsAPI;

namespace TXTesterLibraryWinForm
{
    public class TXTestApplication : IDisposable
    {
        /// <summary>The settings that name the SQL Server and the database the scripts query and back up.</summary>
        public const string SERVER_VARIABLE = "TX_SQL_SERVER", DATABASE_VARIABLE = "TX_SQL_DATABASE";

        protected White.Core.Application myApp;

        /// <summary>The attached program; attaching makes its first window the current one.</summary>
        public White.Core.Application App
        {
            get { return myApp; }
            set
            {
                myApp = value;
                Window = value == null ? null : value.GetWindows().FirstOrDefault();
            }
        }

        /// <summary>The window commands act on; a command with a FormType makes that form current.</summary>
        public Window Window { get; set; }

        public Thread AutoClickThread { get; set; }
        public string AutoClickMessageBoxButton { get; set; }
        public BXTestScript TestScript { get; protected set; }
        /// <summary>"Y" for a trusted connection, or "N###user###password".</summary>
        public string ConnectionString { get; set; }
        public string HANASchema { get; set; }
        public string ServerName { get; set; }
        public string DatabaseName { get; set; }

        public void Run()
        {
            ServerName = Environment.GetEnvironmentVariable(SERVER_VARIABLE);
            DatabaseName = Environment.GetEnvironmentVariable(DATABASE_VARIABLE);
        }

        public void SetTestScript(BXTestScript script)
        {
            TestScript = script;
        }

        /// <summary>A new, closed connection to the scripts' database: ODBC for HANA, else SQL Server.</summary>
        public DbConnection DBConnection
        {
            get
            {
                string[] param = (ConnectionString ?? "Y").Split(new[] { "###" }, StringSplitOptions.None);
                bool trusted = param[0].ToUpper() == "Y";
                if (BxCoreUtility.DBTYPE_HANA)
                    return new OdbcConnection("DSN=" + ServerName + (trusted ? "" : ";UID=" + param[1] + ";PWD=" + param[2]) + ";CURRENTSCHEMA=" + HANASchema);
                var builder = new SqlConnectionStringBuilder { DataSource = ServerName, InitialCatalog = DatabaseName, IntegratedSecurity = trusted };
                if (!trusted)
                {
                    builder.UserID = param[1];
                    builder.Password = param[2];
                }
                return new SqlConnection(builder.ConnectionString);
            }
        }

        /// <summary>The window whose automation id or name is formType; without one, the current window.</summary>
        public Window GetForm(string formType)
        {
            if (string.IsNullOrEmpty(formType))
                return Window;
            Window form = App == null ? null : App.GetWindows().FirstOrDefault(window => window.Id == formType || window.Name == formType);
            if (form == null)
                throw new ScriptErrorException("Form " + formType + " not found.");
            return form;
        }

        public void SendKey(KeyboardInput.SpecialKeys key)
        {
            Window.Keyboard.PressSpecialKey(key);
        }

        public void SendText(string text)
        {
            Window.Keyboard.Enter(text);
        }

        public void Dispose()
        {
            if (AutoClickThread != null && AutoClickThread.IsAlive)
                AutoClickThread.Abort();
            AutoClickThread = null;
            if (App != null)
                App.Close();
            App = null;
        }
    }

    /// <summary>The window that follows a run: told of each step, error and the end, and asked whether the user wants to stop.</summary>
    public interface IBxTesterGUI
    {
        bool StopRequested { get; set; }
        int StartLineIndex { get; }
        void Start();
        void Stop();
        void Step();
        void StepHappened();
        void SetCurrentFile(string file);
        void DisplayNextCommand(string xml);
        void HighLightLine(int line, ref int nextLine);
        void PauseThreadUntilNextCommandAllowed();
        void Error(string step, string message);
        void ExecutionCompleted(bool ok);
    }

    /// <summary>The tester window of a run without one: nothing is shown, no pause and no stop is asked for.</summary>
    public class DummyTesterGUI : IBxTesterGUI
    {
        public bool StopRequested { get; set; }
        public int StartLineIndex { get { return 0; } }
        public void Start() { }
        public void Stop() { }
        public void Step() { }
        public void StepHappened() { }
        public void SetCurrentFile(string file) { }
        public void DisplayNextCommand(string xml) { }
        public void HighLightLine(int line, ref int nextLine) { }
        public void PauseThreadUntilNextCommandAllowed() { }
        public void Error(string step, string message) { }
        public void ExecutionCompleted(bool ok) { }
    }

    public enum WhiteUITypes { it_TextBox, it_CheckBox, it_Panel, it_Other }

    /// <summary>An item of the window with its value as scripts write it: a check box reads "Y" or "N".</summary>
    public class TxUIItem
    {
        protected readonly IUIItem myItem;

        public TxUIItem(IUIItem item)
        {
            myItem = item;
        }

        /// <summary>A list holds its rows here as XML.</summary>
        public string Name { get { return myItem.Name; } }
        public bool Enabled { get { return myItem.Enabled; } }

        public string Text
        {
            get
            {
                if (myItem is TextBox) return ((TextBox)myItem).Text;
                if (myItem is CheckBox) return ((CheckBox)myItem).Checked ? "Y" : "N";
                if (myItem is Panel) return ((Panel)myItem).Text;
                return myItem.Name;
            }
        }

        public WhiteUITypes Type
        {
            get
            {
                if (myItem is TextBox) return WhiteUITypes.it_TextBox;
                if (myItem is CheckBox) return WhiteUITypes.it_CheckBox;
                if (myItem is Panel) return WhiteUITypes.it_Panel;
                return WhiteUITypes.it_Other;
            }
        }
    }

    /// <summary>
    /// What a command addresses: the form (made the current window) and the item by automation id,
    /// with the row LocateRow last found for it when the command gives none. A form or item that
    /// cannot be found is kept in Exception for the command to throw.
    /// </summary>
    public class TXTestCommandContext
    {
        public TXTestApplication App;
        public TxUIItem Item;
        public string ItemID;
        public int Row;
        public Exception Exception;

        protected string myFormType;

        /// <summary>A form only; with formMayBeMissing a missing form leaves no current window instead of an error.</summary>
        public TXTestCommandContext(TXTestApplication app, string formType, Dictionary<string, string> variables, bool formMayBeMissing)
        {
            App = app;
            myFormType = TXTestScriptExecutor.SubstituteVariable(formType, variables);
            if (string.IsNullOrEmpty(myFormType))
                return;
            try
            {
                app.Window = app.GetForm(myFormType);
            }
            catch (Exception e)
            {
                if (formMayBeMissing)
                    app.Window = null;
                else
                    Exception = e;
            }
        }

        public TXTestCommandContext(TXTestApplication app, string formType, string itemID, string column, int row, bool rowSpecified, string whereColumn, Dictionary<string, int> currentRows, Dictionary<string, string> variables)
            : this(app, formType, variables, false)
        {
            ItemID = TXTestScriptExecutor.SubstituteVariable(itemID, variables);
            if (!rowSpecified)
                currentRows.TryGetValue(QualifiedItemID, out row);
            Row = row;
            if (Exception != null || string.IsNullOrEmpty(ItemID))
                return;
            try
            {
                Item = new TxUIItem(app.Window.Get(SearchCriteria.ByAutomationId(ItemID)));
            }
            catch (Exception e)
            {
                Exception = new ScriptErrorException(e.Message + " " + this);
            }
        }

        /// <summary>The key of the item's current row in the executor's CurrentRows.</summary>
        public string QualifiedItemID { get { return myFormType + "." + ItemID; } }

        public override string ToString()
        {
            return string.Format("(Form {0} Item {1} Row {2})", myFormType, ItemID, Row);
        }
    }

    /// <summary>The condition of a LocateRow command: the row whose Column holds Value (variables substituted).</summary>
    public class RowLocator
    {
        protected string myColumn;
        protected string myValue;

        public RowLocator(BXTestScriptLocateRow cmd, TXTestScriptExecutor executor)
        {
            myColumn = executor.SubstituteVariable(cmd.Column);
            myValue = executor.SubstituteVariable(cmd.Value);
        }

        public bool IsEmpty { get { return string.IsNullOrEmpty(myColumn) || myValue == null; } }

        public string ConditionAsString { get { return myColumn + "=" + myValue; } }

        public bool Matches(Dictionary<string, string> columns)
        {
            string value;
            return columns.TryGetValue(myColumn, out value) && value == myValue;
        }
    }
}
