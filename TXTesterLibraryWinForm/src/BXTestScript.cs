/*
 * The script model of the WinForms executor. Its commands address a WinForms program by automation
 * id and differ from the business-application executor's (typed Sleep and DumpScreen time-outs,
 * list-view values, a boolean Skip), so they live here; the execution status and the file format
 * (namespace, reading of scripts written without it) are shared through BxTestLibrary.
 */
using System.Xml.Serialization;
using BxTestLibrary;

namespace TXTesterLibraryWinForm
{
    /// <summary>
    /// Root element BXTestScript in the shared library's BXTestScript.Xsd namespace, the same root
    /// the shared format uses.
    /// </summary>
    [XmlRoot("BXTestScript", Namespace = BxTestLibrary.BXTestScript.Xsd)]
    public class BXTestScript
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Description { get; set; }
        [XmlAttribute] public string Comments { get; set; }
        [XmlAttribute] public bool TypeSafe { get; set; }
        /// <summary>
        /// XmlSerializer sets it when TypeSafe is present and leaves TypeSafe out on writing while
        /// it is false, so an absent attribute is told apart from false; every Specified property
        /// below works the same way.
        /// </summary>
        [XmlIgnore] public bool TypeSafeSpecified { get; set; }
        /// <summary>
        /// Without XmlAttribute it is read and written as a child element, not as an attribute.
        /// </summary>
        public ExecutionStatus ExecutionStatus { get; set; }

        /// <summary>
        /// Each element name maps to one command class, so Items holds the commands in document
        /// order; on writing, an item's runtime type picks its element name, and an object of any
        /// other type makes serialization fail.
        /// </summary>
        [XmlElement("ActivateMenu", typeof(BXTestScriptActivateMenu))]
        [XmlElement("Application", typeof(BXTestScriptApplication))]
        [XmlElement("BreakPoint", typeof(BXTestScriptBreakPoint))]
        [XmlElement("Call", typeof(BXTestScriptCall))]
        [XmlElement("CallEnd", typeof(BXTestScriptCallEnd))]
        [XmlElement("CallModule", typeof(BXTestScriptCallModule))]
        [XmlElement("CheckDBValues", typeof(BXTestScriptCheckDBValues))]
        [XmlElement("CheckField", typeof(BXTestScriptCheckField))]
        [XmlElement("CheckForm", typeof(BXTestScriptCheckForm))]
        [XmlElement("ClickField", typeof(BXTestScriptClickField))]
        [XmlElement("Comment", typeof(BXTestScriptComment))]
        [XmlElement("DumpScreen", typeof(BXTestScriptDumpScreen))]
        [XmlElement("GetFieldValue", typeof(BXTestScriptGetFieldValue))]
        [XmlElement("LocateRow", typeof(BXTestScriptLocateRow))]
        [XmlElement("ReportScreenshot", typeof(BXTestScriptReportScreenshot))]
        [XmlElement("Screenshot", typeof(BXTestScriptScreenshot))]
        [XmlElement("SendText", typeof(BXTestScriptSendText))]
        [XmlElement("SetField", typeof(BXTestScriptSetField))]
        [XmlElement("SetVariable", typeof(BXTestScriptSetVariable))]
        [XmlElement("Sleep", typeof(BXTestScriptSleep))]
        [XmlElement("UserConfirmation", typeof(BXTestScriptUserConfirmation))]
        [XmlElement("WaitEvent", typeof(BXTestScriptWaitEvent))]
        public object[] Items { get; set; }

        /// <summary>
        /// Built once and shared by ReadXml and ToXml, since constructing an XmlSerializer
        /// generates serialization code.
        /// </summary>
        protected static readonly XmlSerializer theSerializer = new XmlSerializer(typeof(BXTestScript));

        public static BXTestScript ReadXml(string filename)
        {
            // Reads the whole file as one string for the shared Deserialize; the cast expects it
            // to return this type, and a missing file throws from File.ReadAllText.
            return (BXTestScript)BxTestLibrary.BXTestScript.Deserialize(theSerializer, System.IO.File.ReadAllText(filename));
        }

        public string ToXml()
        {
            // Uses the same serializer as ReadXml, so writing and reading follow one element map.
            return BxTestLibrary.BXTestScript.Serialize(theSerializer, this);
        }

        public void WriteXml(string filename)
        {
            // Overwrites any existing file; Encoding.UTF8 writes a byte-order mark before the XML.
            System.IO.File.WriteAllText(filename, ToXml(), System.Text.Encoding.UTF8);
        }

        public override string ToString()
        {
            // For example, Name Login with three items gives "BXTestScript Login (3 commands)";
            // null Items counts as 0 rather than throwing.
            return "BXTestScript " + Name + " (" + (Items == null ? 0 : Items.Length) + " commands)";
        }
    }

    /// <summary>
    /// ExecutionStatus is serialized, so a script that is written back out keeps each command's
    /// status.
    /// </summary>
    public interface IBXTestScriptCommand
    {
        ExecutionStatus ExecutionStatus { get; set; }
    }

    /// <summary>
    /// In this model only BXTestScriptItemCommand implements it.
    /// </summary>
    public interface IBXTestScriptCommandWithAutoMsgBoxAndTraceEvents : IBXTestScriptCommand
    {
        string AutoMsgBox { get; set; }
        bool TraceEvents { get; set; }
        bool TraceEventsSpecified { get; set; }
    }

    /// <summary>
    /// Base of every command class in Items, adding the Comments and IgnoreError attributes.
    /// </summary>
    public abstract class BXTestScriptWinFormCommand : IBXTestScriptCommand
    {
        public ExecutionStatus ExecutionStatus { get; set; }
        [XmlAttribute] public string Comments { get; set; }
        [XmlAttribute] public bool IgnoreError { get; set; }
        [XmlIgnore] public bool IgnoreErrorSpecified { get; set; }

        public override string ToString()
        {
            // Every command prints through the shared Describe.
            return BxTestLibrary.BXTestScriptCommand.Describe(this);
        }
    }

    /// <summary>
    /// FormType picks the window, which becomes current, and ItemID picks the item, which the
    /// command context looks up by automation id.
    /// </summary>
    public abstract class BXTestScriptItemCommand : BXTestScriptWinFormCommand, IBXTestScriptCommandWithAutoMsgBoxAndTraceEvents
    {
        [XmlAttribute] public string FormType { get; set; }
        [XmlAttribute] public string ItemID { get; set; }
        [XmlAttribute] public string Column { get; set; }
        [XmlAttribute] public int Row { get; set; }
        /// <summary>
        /// False when the script gives no Row; the command context then takes the row last stored
        /// for the substituted FormType.ItemID, or 0 if there is none.
        /// </summary>
        [XmlIgnore] public bool RowSpecified { get; set; }
        [XmlAttribute] public string AutoMsgBox { get; set; }
        [XmlAttribute] public bool TraceEvents { get; set; }
        [XmlIgnore] public bool TraceEventsSpecified { get; set; }
    }

    public class BXTestScriptActivateMenu : BXTestScriptWinFormCommand
    {
        [XmlAttribute] public string MenuID { get; set; }
    }

    /// <summary>Starts the program under test: &lt;Application Launch="app.exe" Arguments="..." /&gt;.</summary>
    public class BXTestScriptApplication : BXTestScriptWinFormCommand
    {
        [XmlAttribute] public string Launch { get; set; }
        [XmlAttribute] public string Arguments { get; set; }
    }

    /// <summary>
    /// The element alone is the command; it has only the base attributes.
    /// </summary>
    public class BXTestScriptBreakPoint : BXTestScriptWinFormCommand { }

    public class BXTestScriptCall : BXTestScriptWinFormCommand
    {
        [XmlAttribute] public string Path { get; set; }
    }

    public class BXTestScriptCallEnd : BXTestScriptWinFormCommand { }

    public class BXTestScriptCallModule : BXTestScriptWinFormCommand
    {
        [XmlAttribute] public string ModuleName { get; set; }
        /// <summary>
        /// XmlElement on an array writes each entry as its own Parameter child, with no wrapping
        /// element.
        /// </summary>
        [XmlElement("Parameter")] public BXTestScriptCallModuleParameter[] Parameter { get; set; }
    }

    public class BXTestScriptCheckDBValues : BXTestScriptWinFormCommand
    {
        [XmlAttribute] public string Query { get; set; }
        [XmlAttribute] public string Variable { get; set; }
        /// <summary>
        /// An enum attribute holds the member's name; with no Specified companion it is always
        /// written, and when absent on reading it stays the enum's zero value.
        /// </summary>
        [XmlAttribute] public FieldValidationOperators Op { get; set; }
        [XmlAttribute] public bool ErrorIfFound { get; set; }
        [XmlIgnore] public bool ErrorIfFoundSpecified { get; set; }
    }

    public class BXTestScriptCheckField : BXTestScriptItemCommand
    {
        [XmlAttribute] public bool Skip { get; set; }
        [XmlIgnore] public bool SkipSpecified { get; set; }
        [XmlAttribute] public string Value { get; set; }
        /// <summary>
        /// When absent on reading, it stays String, the zero value of VariableType below.
        /// </summary>
        [XmlAttribute] public VariableType ValueType { get; set; }
        [XmlAttribute] public string RegexPattern { get; set; }
        [XmlAttribute] public FieldValidationOperators Op { get; set; }
        [XmlAttribute] public bool Enabled { get; set; }
        /// <summary>
        /// Tells whether the script gave Enabled at all, since Enabled alone reads false either
        /// way.
        /// </summary>
        [XmlIgnore] public bool EnabledSpecified { get; set; }
    }

    public class BXTestScriptCheckForm : BXTestScriptWinFormCommand
    {
        [XmlAttribute] public string FormType { get; set; }
        [XmlAttribute] public bool Visible { get; set; }
        [XmlIgnore] public bool VisibleSpecified { get; set; }
    }

    public class BXTestScriptClickField : BXTestScriptItemCommand
    {
        [XmlAttribute] public string Modifier { get; set; }
    }

    public class BXTestScriptComment : BXTestScriptWinFormCommand
    {
        [XmlAttribute] public string Text { get; set; }
        [XmlAttribute] public bool Display { get; set; }
        [XmlIgnore] public bool DisplaySpecified { get; set; }
        [XmlAttribute] public ScreenTextPositions Position { get; set; }
        /// <summary>
        /// When absent, Position stays Center, the zero member of ScreenTextPositions, and
        /// PositionSpecified is false.
        /// </summary>
        [XmlIgnore] public bool PositionSpecified { get; set; }
    }

    /// <summary>Prints the window's items to the console, after an optional wait in milliseconds.</summary>
    public class BXTestScriptDumpScreen : BXTestScriptWinFormCommand
    {
        /// <summary>
        /// When absent, it stays 0 with TimeOutSpecified false; a value that is not an integer
        /// makes the whole script fail to deserialize.
        /// </summary>
        [XmlAttribute] public int TimeOut { get; set; }
        [XmlIgnore] public bool TimeOutSpecified { get; set; }
    }

    public class BXTestScriptGetFieldValue : BXTestScriptItemCommand
    {
        [XmlAttribute] public string Variable { get; set; }
        [XmlAttribute] public VariableType ValueType { get; set; }
        [XmlAttribute] public string RegexPattern { get; set; }
    }

    public class BXTestScriptLocateRow : BXTestScriptItemCommand
    {
        [XmlAttribute] public string Value { get; set; }
        /// <summary>
        /// CountSpecified and SearchAscendingSpecified tell missing attributes apart from 0 and
        /// false.
        /// </summary>
        [XmlAttribute] public int Count { get; set; }
        [XmlIgnore] public bool CountSpecified { get; set; }
        [XmlAttribute] public bool SearchAscending { get; set; }
        [XmlIgnore] public bool SearchAscendingSpecified { get; set; }
    }

    public class BXTestScriptReportScreenshot : BXTestScriptWinFormCommand
    {
        [XmlAttribute] public string Text { get; set; }
        [XmlAttribute] public ScreenTextPositions Position { get; set; }
        [XmlIgnore] public bool PositionSpecified { get; set; }
    }

    public class BXTestScriptScreenshot : BXTestScriptWinFormCommand
    {
        [XmlAttribute] public string FormType { get; set; }
        [XmlAttribute] public string File { get; set; }
    }

    public class BXTestScriptSendText : BXTestScriptWinFormCommand
    {
        [XmlAttribute] public string Text { get; set; }
        [XmlAttribute] public bool ToWinForm { get; set; }
        [XmlIgnore] public bool ToWinFormSpecified { get; set; }
    }

    public class BXTestScriptSetField : BXTestScriptItemCommand
    {
        [XmlAttribute] public string Value { get; set; }
        [XmlAttribute] public string CondValue { get; set; }
        [XmlAttribute] public string WhereColumn { get; set; }
    }

    public class BXTestScriptSetVariable : BXTestScriptWinFormCommand
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string SQLSelect { get; set; }
        [XmlAttribute] public string Value { get; set; }
    }

    /// <summary>Waits TimeOut milliseconds.</summary>
    public class BXTestScriptSleep : BXTestScriptWinFormCommand
    {
        /// <summary>
        /// Without a Specified companion it is always written, and it reads as 0 when absent.
        /// </summary>
        [XmlAttribute] public int TimeOut { get; set; }
    }

    public class BXTestScriptUserConfirmation : BXTestScriptWinFormCommand
    {
        [XmlAttribute] public string Message { get; set; }
    }

    /// <summary>
    /// It has no attributes of its own; the element alone is the command.
    /// </summary>
    public class BXTestScriptWaitEvent : BXTestScriptWinFormCommand { }

    /// <summary>ListView reads a column of the current row from a list whose name holds its rows as XML.</summary>
    public enum VariableType
    {
        /// <summary>
        /// XmlSerializer reads and writes these by name, so reordering them leaves files readable,
        /// but String must stay first for an absent ValueType to mean String; a name not listed
        /// here makes reading fail.
        /// </summary>
        String, Integer, Decimal, Date, Time, ListView,
        String9, String10, String11, String12, String13, String14, String15, String16, String17, String18,
        String19, String20, String21, String22, String50, String100, String254
    }

    /// <summary>
    /// Center is the zero value, so a Comment or ReportScreenshot without Position reads as Center.
    /// </summary>
    public enum ScreenTextPositions { Center, TopLeft, TopRight, BottomLeft, BottomRight }
}
