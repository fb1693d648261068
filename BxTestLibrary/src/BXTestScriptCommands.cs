/*
 * Declares one class for each command element a script may hold, each bound to its element name by
 * the XmlElement list on BXTestScript.Items. The classes carry only serialized settings: XML
 * attributes of the element, plus CallModule's Parameter children. Each class also inherits Skip,
 * Comments, IgnoreError and ExecutionStatus from BXTestScriptCommand. A value property paired with
 * a ...Specified flag lets the code tell an absent attribute from one set to the default, while
 * strings are simply null when absent. The five classes that carry AutoMsgBox and TraceEvents also
 * implement the interface for those two settings.
 */
using System.Xml.Serialization;

namespace BxTestLibrary
{
    /// <summary>
    /// Check has a Specified flag, so leaving it out differs from Check="false". MenuID and
    /// MenuTitle are separate strings, and either may be null.
    /// </summary>
    public class BXTestScriptActivateMenu : BXTestScriptCommand, IBXTestScriptCommand
    {
        [XmlAttribute] public bool Check { get; set; }
        [XmlIgnore] public bool CheckSpecified { get; set; }
        [XmlAttribute] public string MenuID { get; set; }
        [XmlAttribute] public string MenuTitle { get; set; }
    }

    public class BXTestScriptCall : BXTestScriptCommand, IBXTestScriptCommand
    {
        [XmlAttribute] public string Path { get; set; }
    }

    /// <summary>
    /// Has no attributes of its own; only the inherited Skip, Comments, IgnoreError and
    /// ExecutionStatus are read and written.
    /// </summary>
    public class BXTestScriptCallEnd : BXTestScriptCommand, IBXTestScriptCommand
    {
    }

    public class BXTestScriptCallModule : BXTestScriptCommand, IBXTestScriptCommand
    {
        [XmlAttribute] public string ModuleName { get; set; }
        /// <summary>
        /// XmlElement on the array puts each parameter directly under CallModule as a Parameter
        /// element, with no wrapping element, and keeps document order. The array is null when
        /// there are none.
        /// </summary>
        [XmlElement("Parameter")] public BXTestScriptCallModuleParameter[] Parameter { get; set; }
    }

    /// <summary>
    /// ErrorIfFound has a Specified flag, so its absence can be told from false. Query and
    /// QueryHANA are kept side by side as separate attributes, and this type does not choose
    /// between them.
    /// </summary>
    public class BXTestScriptCheckDBValues : BXTestScriptCommand, IBXTestScriptCommand
    {
        [XmlAttribute] public bool ErrorIfFound { get; set; }
        [XmlIgnore] public bool ErrorIfFoundSpecified { get; set; }
        [XmlAttribute] public string Expression { get; set; }
        [XmlAttribute] public string Query { get; set; }
        [XmlAttribute] public string QueryHANA { get; set; }
    }

    /// <summary>
    /// Row is an int, so without RowSpecified a script naming no row would look the same as
    /// Row="0". Reading sets RowSpecified whenever the attribute is present, Row="0" included. When
    /// their attributes are absent, Op reads as Equal, ValueType as String and Enabled as false,
    /// each with its flag false.
    /// </summary>
    public class BXTestScriptCheckField : BXTestScriptCommand, IBXTestScriptCommandWithAutoMsgBoxAndTraceEvents
    {
        [XmlAttribute] public string Column { get; set; }
        [XmlAttribute] public string Condition { get; set; }
        [XmlAttribute] public bool Enabled { get; set; }
        [XmlIgnore] public bool EnabledSpecified { get; set; }
        [XmlAttribute] public string Expression { get; set; }
        [XmlAttribute] public string FormType { get; set; }
        [XmlAttribute] public string Format { get; set; }
        [XmlAttribute] public string Instance { get; set; }
        [XmlAttribute] public string ItemID { get; set; }
        [XmlAttribute] public FieldValidationOperators Op { get; set; }
        [XmlIgnore] public bool OpSpecified { get; set; }
        [XmlAttribute] public int Row { get; set; }
        [XmlIgnore] public bool RowSpecified { get; set; }
        [XmlAttribute] public string Value { get; set; }
        [XmlAttribute] public VariableType ValueType { get; set; }
        [XmlIgnore] public bool ValueTypeSpecified { get; set; }
        /// <summary>
        /// These implement the interface members implicitly, under the same attribute names as in
        /// the other four classes that carry them.
        /// </summary>
        [XmlAttribute] public string AutoMsgBox { get; set; }
        [XmlAttribute] public bool TraceEvents { get; set; }
        [XmlIgnore] public bool TraceEventsSpecified { get; set; }
    }

    /// <summary>
    /// A missing FormMode reads as Add, the first member of FormModes, with FormModeSpecified
    /// false, so check the flag before treating Add as requested. Visible works the same way with
    /// false.
    /// </summary>
    public class BXTestScriptCheckForm : BXTestScriptCommand, IBXTestScriptCommand
    {
        [XmlAttribute] public FormModes FormMode { get; set; }
        [XmlIgnore] public bool FormModeSpecified { get; set; }
        [XmlAttribute] public string FormType { get; set; }
        [XmlAttribute] public string Instance { get; set; }
        [XmlAttribute] public bool Visible { get; set; }
        [XmlIgnore] public bool VisibleSpecified { get; set; }
    }

    /// <summary>
    /// Has the comparison settings of CheckField (Op, Value, ValueType, Condition, Expression,
    /// Format) but names a variable instead of a form item, so it has no form, row or column
    /// attributes.
    /// </summary>
    public class BXTestScriptCheckVariable : BXTestScriptCommand, IBXTestScriptCommand
    {
        [XmlAttribute] public string Condition { get; set; }
        [XmlAttribute] public string Expression { get; set; }
        [XmlAttribute] public string Format { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public FieldValidationOperators Op { get; set; }
        [XmlIgnore] public bool OpSpecified { get; set; }
        [XmlAttribute] public string Value { get; set; }
        [XmlAttribute] public VariableType ValueType { get; set; }
        [XmlIgnore] public bool ValueTypeSpecified { get; set; }
    }

    /// <summary>
    /// Row and WindowsClick carry Specified flags. ClickType, Modifier, CondValue and SelectValue
    /// are free text kept as written, with no enum to limit their values.
    /// </summary>
    public class BXTestScriptClickField : BXTestScriptCommand, IBXTestScriptCommandWithAutoMsgBoxAndTraceEvents
    {
        [XmlAttribute] public string ClickType { get; set; }
        [XmlAttribute] public string Column { get; set; }
        [XmlAttribute] public string CondValue { get; set; }
        [XmlAttribute] public string FormType { get; set; }
        [XmlAttribute] public string Instance { get; set; }
        [XmlAttribute] public string ItemID { get; set; }
        [XmlAttribute] public string Modifier { get; set; }
        [XmlAttribute] public int Row { get; set; }
        [XmlIgnore] public bool RowSpecified { get; set; }
        [XmlAttribute] public string SelectValue { get; set; }
        [XmlAttribute] public bool WindowsClick { get; set; }
        [XmlIgnore] public bool WindowsClickSpecified { get; set; }
        [XmlAttribute] public string AutoMsgBox { get; set; }
        [XmlAttribute] public bool TraceEvents { get; set; }
        [XmlIgnore] public bool TraceEventsSpecified { get; set; }
    }

    /// <summary>
    /// A missing Position reads as Center and a missing Display as false, each with its flag false.
    /// </summary>
    public class BXTestScriptComment : BXTestScriptCommand, IBXTestScriptCommand
    {
        [XmlAttribute] public bool Display { get; set; }
        [XmlIgnore] public bool DisplaySpecified { get; set; }
        [XmlAttribute] public CommentPosition Position { get; set; }
        [XmlIgnore] public bool PositionSpecified { get; set; }
        [XmlAttribute] public string Text { get; set; }
    }

    /// <summary>
    /// Locates an item the way CheckField does, by FormType, Instance, ItemID, Row and Column, and
    /// adds Variable and ValueType. ValueType reads as String when absent.
    /// </summary>
    public class BXTestScriptGetFieldValue : BXTestScriptCommand, IBXTestScriptCommandWithAutoMsgBoxAndTraceEvents
    {
        [XmlAttribute] public string Column { get; set; }
        [XmlAttribute] public string Expression { get; set; }
        [XmlAttribute] public string FormType { get; set; }
        [XmlAttribute] public string Instance { get; set; }
        [XmlAttribute] public string ItemID { get; set; }
        [XmlAttribute] public int Row { get; set; }
        [XmlIgnore] public bool RowSpecified { get; set; }
        [XmlAttribute] public string Variable { get; set; }
        [XmlAttribute] public VariableType ValueType { get; set; }
        [XmlIgnore] public bool ValueTypeSpecified { get; set; }
        [XmlAttribute] public string AutoMsgBox { get; set; }
        [XmlAttribute] public bool TraceEvents { get; set; }
        [XmlIgnore] public bool TraceEventsSpecified { get; set; }
    }

    /// <summary>
    /// Count, Row and SearchAscending each carry a Specified flag; when their attributes are absent
    /// they read as 0, 0 and false.
    /// </summary>
    public class BXTestScriptLocateRow : BXTestScriptCommand, IBXTestScriptCommandWithAutoMsgBoxAndTraceEvents
    {
        [XmlAttribute] public string Column { get; set; }
        [XmlAttribute] public int Count { get; set; }
        [XmlIgnore] public bool CountSpecified { get; set; }
        [XmlAttribute] public string FormType { get; set; }
        [XmlAttribute] public string Instance { get; set; }
        [XmlAttribute] public string ItemID { get; set; }
        [XmlAttribute] public int Row { get; set; }
        [XmlIgnore] public bool RowSpecified { get; set; }
        [XmlAttribute] public bool SearchAscending { get; set; }
        [XmlIgnore] public bool SearchAscendingSpecified { get; set; }
        [XmlAttribute] public string Value { get; set; }
        [XmlAttribute] public string AutoMsgBox { get; set; }
        [XmlAttribute] public bool TraceEvents { get; set; }
        [XmlIgnore] public bool TraceEventsSpecified { get; set; }
    }

    /// <summary>
    /// All five attributes are strings and null when absent; nothing here requires any of them.
    /// </summary>
    public class BXTestScriptMessageBoardSend : BXTestScriptCommand, IBXTestScriptCommand
    {
        [XmlAttribute] public string Code { get; set; }
        [XmlAttribute] public string Data { get; set; }
        [XmlAttribute] public string Description { get; set; }
        [XmlAttribute] public string Destination { get; set; }
        [XmlAttribute] public string Source { get; set; }
    }

    /// <summary>
    /// ExitReportViewer, MinimizeAfter and ResizeToSBOSize have no Specified flag, so the
    /// serializer always writes them, as false when unset, while Describe leaves the false ones
    /// out. A missing Position reads as Center.
    /// </summary>
    public class BXTestScriptReportScreenshot : BXTestScriptCommand, IBXTestScriptCommand
    {
        [XmlAttribute] public bool ExitReportViewer { get; set; }
        [XmlAttribute] public bool MinimizeAfter { get; set; }
        [XmlAttribute] public CommentPosition Position { get; set; }
        [XmlIgnore] public bool PositionSpecified { get; set; }
        [XmlAttribute] public bool ResizeToSBOSize { get; set; }
        [XmlAttribute] public string Text { get; set; }
    }

    /// <summary>
    /// Strings only, each null when absent.
    /// </summary>
    public class BXTestScriptScreenshot : BXTestScriptCommand, IBXTestScriptCommand
    {
        [XmlAttribute] public string File { get; set; }
        [XmlAttribute] public string FormType { get; set; }
        [XmlAttribute] public string Instance { get; set; }
    }

    /// <summary>
    /// ToWinForm carries a Specified flag, so its absence differs from ToWinForm="false".
    /// </summary>
    public class BXTestScriptSendText : BXTestScriptCommand, IBXTestScriptCommand
    {
        [XmlAttribute] public string Text { get; set; }
        [XmlAttribute] public bool ToWinForm { get; set; }
        [XmlIgnore] public bool ToWinFormSpecified { get; set; }
    }

    /// <summary>
    /// Shares CheckField's item location and adds WhereColumn and CondValue. Value and Expression
    /// are separate attributes, and either or both may be set or null.
    /// </summary>
    public class BXTestScriptSetField : BXTestScriptCommand, IBXTestScriptCommandWithAutoMsgBoxAndTraceEvents
    {
        [XmlAttribute] public string Column { get; set; }
        [XmlAttribute] public string CondValue { get; set; }
        [XmlAttribute] public string Expression { get; set; }
        [XmlAttribute] public string FormType { get; set; }
        [XmlAttribute] public string Instance { get; set; }
        [XmlAttribute] public string ItemID { get; set; }
        [XmlAttribute] public int Row { get; set; }
        [XmlIgnore] public bool RowSpecified { get; set; }
        [XmlAttribute] public string Value { get; set; }
        [XmlAttribute] public VariableType ValueType { get; set; }
        [XmlIgnore] public bool ValueTypeSpecified { get; set; }
        [XmlAttribute] public string WhereColumn { get; set; }
        [XmlAttribute] public string AutoMsgBox { get; set; }
        [XmlAttribute] public bool TraceEvents { get; set; }
        [XmlIgnore] public bool TraceEventsSpecified { get; set; }
    }

    /// <summary>
    /// X, Y, Width and Height each have their own Specified flag, so a script may give only some of
    /// them. For example, X="0" Y="0" alone sets XSpecified and YSpecified and leaves Width and
    /// Height unspecified at 0. A missing AutoPositionStrategy reads as Cascade.
    /// </summary>
    public class BXTestScriptSetFormPosition : BXTestScriptCommand, IBXTestScriptCommand
    {
        [XmlAttribute] public BXTestScriptSetFormPositionAutoPositionStrategy AutoPositionStrategy { get; set; }
        [XmlIgnore] public bool AutoPositionStrategySpecified { get; set; }
        [XmlAttribute] public string FormType { get; set; }
        [XmlAttribute] public int Height { get; set; }
        [XmlIgnore] public bool HeightSpecified { get; set; }
        [XmlAttribute] public string Instance { get; set; }
        [XmlAttribute] public int Width { get; set; }
        [XmlIgnore] public bool WidthSpecified { get; set; }
        [XmlAttribute] public int X { get; set; }
        [XmlIgnore] public bool XSpecified { get; set; }
        [XmlAttribute] public int Y { get; set; }
        [XmlIgnore] public bool YSpecified { get; set; }
    }

    /// <summary>
    /// Holds only FormType and Value, both strings and null when absent.
    /// </summary>
    public class BXTestScriptSetTestUserDataSource : BXTestScriptCommand, IBXTestScriptCommand
    {
        [XmlAttribute] public string FormType { get; set; }
        [XmlAttribute] public string Value { get; set; }
    }

    /// <summary>
    /// Value, Expression, Query, SQLSelect and SQLSelectHANA are separate string attributes, and
    /// this type does not say which one wins when several are given. DetectNotFound and
    /// IgnoreNotFound each have their own Specified flag, so a script may set both.
    /// </summary>
    public class BXTestScriptSetVariable : BXTestScriptCommand, IBXTestScriptCommand
    {
        [XmlAttribute] public bool DetectNotFound { get; set; }
        [XmlIgnore] public bool DetectNotFoundSpecified { get; set; }
        [XmlAttribute] public string Expression { get; set; }
        [XmlAttribute] public bool IgnoreNotFound { get; set; }
        [XmlIgnore] public bool IgnoreNotFoundSpecified { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Query { get; set; }
        [XmlAttribute] public string SQLSelect { get; set; }
        [XmlAttribute] public string SQLSelectHANA { get; set; }
        [XmlAttribute] public string Value { get; set; }
    }

    /// <summary>
    /// TimeOut is a string here, unlike WaitEvent's int, so it is kept exactly as written and
    /// nothing in this type parses it.
    /// </summary>
    public class BXTestScriptSleep : BXTestScriptCommand, IBXTestScriptCommand
    {
        [XmlAttribute] public string TimeOut { get; set; }
    }

    /// <summary>
    /// Holds only Message, which is null when absent.
    /// </summary>
    public class BXTestScriptUserConfirmation : BXTestScriptCommand, IBXTestScriptCommand
    {
        [XmlAttribute] public string Message { get; set; }
    }

    /// <summary>
    /// EventType is free text rather than an enum. A missing TimeOut reads as 0 with
    /// TimeOutSpecified false.
    /// </summary>
    public class BXTestScriptWaitEvent : BXTestScriptCommand, IBXTestScriptCommand
    {
        [XmlAttribute] public string EventType { get; set; }
        [XmlAttribute] public string FormType { get; set; }
        [XmlAttribute] public string ItemID { get; set; }
        [XmlAttribute] public int TimeOut { get; set; }
        [XmlIgnore] public bool TimeOutSpecified { get; set; }
    }

    /// <summary>
    /// Like CallEnd, it carries only the inherited members.
    /// </summary>
    public class BXTestScriptBreakPoint : BXTestScriptCommand, IBXTestScriptCommand
    {
    }
}
