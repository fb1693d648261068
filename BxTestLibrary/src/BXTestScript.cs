/*
 * Holds the XML model of a test script and reads and writes it with XmlSerializer. ReadXml and
 * ReadXmlFromString go through Deserialize, which first moves a root element that lies outside the
 * script namespace into it. ToXml and WriteXml go through Serialize. Both steps take the
 * serializer as a parameter, so another script model can share them. Commands sit in the Items
 * array in document order, each typed by its element name, and the script and each command class
 * may carry an ExecutionStatus. A value paired with a ...Specified property follows the
 * XmlSerializer rule: it is written only when its flag is true, and reading sets the flag when the
 * attribute is present.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace BxTestLibrary
{
    /// <summary>
    /// A test script: its commands in order, and after a run, the execution log with each
    /// command's ExecutionStatus. Example:
    /// &lt;BXTestScript Name="Order"&gt;&lt;SetField FormType="139" ItemID="4" Value="C1" /&gt;&lt;/BXTestScript&gt;
    /// </summary>
    [XmlRoot("BXTestScript", Namespace = Xsd)]
    public class BXTestScript
    {
        /// <summary>
        /// Deserialize compares the root element's namespace with this value, so files written with
        /// any other namespace go through its rewrite step.
        /// </summary>
        public const string Xsd = "http://tempuri.org/BXTestScript.xsd";

        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Description { get; set; }
        [XmlAttribute] public string Comments { get; set; }
        [XmlAttribute] public bool TypeSafe { get; set; }
        /// <summary>
        /// Written only when true, and set by the serializer whenever the TypeSafe attribute was
        /// read, so false here means the attribute was absent, not that it said false.
        /// </summary>
        [XmlIgnore] public bool TypeSafeSpecified { get; set; }
        /// <summary>
        /// Read and written as a child element; it is null when that element is absent, and nothing
        /// is then written for it.
        /// </summary>
        public ExecutionStatus ExecutionStatus { get; set; }

        /// <summary>
        /// Each XmlElement maps one element name to one command class, so Items holds a mix of
        /// those classes in document order and each is written back under its own name. A new
        /// command class must be added here, since the serializer cannot write an Items entry of an
        /// unlisted type.
        /// </summary>
        [XmlElement("ActivateMenu", typeof(BXTestScriptActivateMenu))]
        [XmlElement("Call", typeof(BXTestScriptCall))]
        [XmlElement("CallEnd", typeof(BXTestScriptCallEnd))]
        [XmlElement("CallModule", typeof(BXTestScriptCallModule))]
        [XmlElement("CheckDBValues", typeof(BXTestScriptCheckDBValues))]
        [XmlElement("CheckField", typeof(BXTestScriptCheckField))]
        [XmlElement("CheckForm", typeof(BXTestScriptCheckForm))]
        [XmlElement("CheckVariable", typeof(BXTestScriptCheckVariable))]
        [XmlElement("ClickField", typeof(BXTestScriptClickField))]
        [XmlElement("Comment", typeof(BXTestScriptComment))]
        [XmlElement("GetFieldValue", typeof(BXTestScriptGetFieldValue))]
        [XmlElement("LocateRow", typeof(BXTestScriptLocateRow))]
        [XmlElement("MessageBoardSend", typeof(BXTestScriptMessageBoardSend))]
        [XmlElement("ReportScreenshot", typeof(BXTestScriptReportScreenshot))]
        [XmlElement("Screenshot", typeof(BXTestScriptScreenshot))]
        [XmlElement("SendText", typeof(BXTestScriptSendText))]
        [XmlElement("SetField", typeof(BXTestScriptSetField))]
        [XmlElement("SetFormPosition", typeof(BXTestScriptSetFormPosition))]
        [XmlElement("SetTestUserDataSource", typeof(BXTestScriptSetTestUserDataSource))]
        [XmlElement("SetVariable", typeof(BXTestScriptSetVariable))]
        [XmlElement("Sleep", typeof(BXTestScriptSleep))]
        [XmlElement("UserConfirmation", typeof(BXTestScriptUserConfirmation))]
        [XmlElement("WaitEvent", typeof(BXTestScriptWaitEvent))]
        [XmlElement("BreakPoint", typeof(BXTestScriptBreakPoint))]
        public object[] Items { get; set; }

        /// <summary>
        /// Built once and shared by ReadXmlFromString and ToXml, because constructing an
        /// XmlSerializer for a type is costly.
        /// </summary>
        protected static readonly XmlSerializer theSerializer = new XmlSerializer(typeof(BXTestScript));

        public static BXTestScript ReadXml(string filename)
        {
            // The whole file is read as text, so its encoding comes from a byte order mark or is
            // taken as UTF-8.
            return ReadXmlFromString(File.ReadAllText(filename));
        }

        /// <summary>
        /// Scripts may be written without the namespace; it is added before reading.
        /// </summary>
        public static BXTestScript ReadXmlFromString(string xml)
        {
            return (BXTestScript)Deserialize(theSerializer, xml);
        }

        /// <summary>Reads a script with the given serializer; the WinForms executor has a script model of its own.</summary>
        public static object Deserialize(XmlSerializer serializer, string xml)
        {
            // The text is loaded into a DOM first so that the root's namespace can be checked; the
            // serializer rejects a root element outside the namespace given in XmlRoot.
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            // For such a root, a default xmlns equal to Xsd is added by text replacement and the
            // document is reloaded, so its unprefixed child elements inherit that namespace.
            // Explicit empty xmlns declarations are dropped because they would keep those children
            // outside it.
            if (doc.DocumentElement.NamespaceURI != Xsd)
                doc.LoadXml(doc.OuterXml.Replace("<BXTestScript", "<BXTestScript xmlns=\"" + Xsd + "\"").Replace(" xmlns=\"\"", ""));
            // The node reader feeds the serializer the DOM as fixed up, not the original text.
            using (var reader = new XmlNodeReader(doc))
                return serializer.Deserialize(reader);
        }

        public string ToXml()
        {
            return Serialize(theSerializer, this);
        }

        public static string Serialize(XmlSerializer serializer, object script)
        {
            var sb = new StringBuilder();
            // Output is indented and has no XML declaration. The writer must be disposed before
            // the builder is read, because it may still hold unflushed output.
            using (var writer = XmlWriter.Create(sb, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
                serializer.Serialize(writer, script);
            return sb.ToString();
        }

        public void WriteXml(string filename)
        {
            // Encoding.UTF8 puts a byte order mark at the start of the file.
            File.WriteAllText(filename, ToXml(), Encoding.UTF8);
        }

        public override string ToString()
        {
            // Counts 0 commands when Items is null; otherwise it gives, for example, "BXTestScript
            // Order (3 commands)".
            return "BXTestScript " + Name + " (" + (Items == null ? 0 : Items.Length) + " commands)";
        }
    }

    /// <summary>
    /// Result of a run for the script or for one command. Status and Text are written when not
    /// null, and every other attribute only when its ...Specified flag is true, so whoever sets a
    /// value must also set its flag.
    /// </summary>
    public class ExecutionStatus
    {
        [XmlAttribute] public string Status { get; set; }
        [XmlAttribute] public string Text { get; set; }
        [XmlAttribute] public DateTime ExecutedOn { get; set; }
        [XmlIgnore] public bool ExecutedOnSpecified { get; set; }
        [XmlAttribute] public int ExecutionMillis { get; set; }
        [XmlIgnore] public bool ExecutionMillisSpecified { get; set; }
        [XmlAttribute] public bool ProgramError { get; set; }
        [XmlIgnore] public bool ProgramErrorSpecified { get; set; }
        [XmlAttribute] public bool ScriptError { get; set; }
        [XmlIgnore] public bool ScriptErrorSpecified { get; set; }
        [XmlAttribute] public bool CheckpointFailure { get; set; }
        [XmlIgnore] public bool CheckpointFailureSpecified { get; set; }
        [XmlAttribute] public bool Warning { get; set; }
        [XmlIgnore] public bool WarningSpecified { get; set; }
    }

    public interface IBXTestScriptCommand
    {
        ExecutionStatus ExecutionStatus { get; set; }
        string Skip { get; set; }
    }

    /// <summary>
    /// Implemented by CheckField, ClickField, GetFieldValue, LocateRow and SetField, so that those
    /// two settings can be read through one type.
    /// </summary>
    public interface IBXTestScriptCommandWithAutoMsgBoxAndTraceEvents : IBXTestScriptCommand
    {
        string AutoMsgBox { get; set; }
        bool TraceEvents { get; set; }
        bool TraceEventsSpecified { get; set; }
    }

    /// <summary>
    /// What every command carries: its skip condition, comments, whether an error only warns, and
    /// after a run its ExecutionStatus.
    /// </summary>
    public abstract class BXTestScriptCommand : IBXTestScriptCommand
    {
        public ExecutionStatus ExecutionStatus { get; set; }
        [XmlAttribute] public string Skip { get; set; }
        [XmlAttribute] public string Comments { get; set; }
        [XmlAttribute] public bool IgnoreError { get; set; }
        /// <summary>
        /// Tells an absent IgnoreError from IgnoreError="false"; while it is false, IgnoreError is
        /// not written.
        /// </summary>
        [XmlIgnore] public bool IgnoreErrorSpecified { get; set; }

        public override string ToString()
        {
            return Describe(this);
        }

        /// <summary>The command's name and the attributes it sets.</summary>
        public static string Describe(object command)
        {
            // Starts from the class name with "BXTestScript" removed, so BXTestScriptSetField
            // gives "SetField".
            var sb = new StringBuilder(command.GetType().Name.Replace("BXTestScript", ""));
            foreach (var property in command.GetType().GetProperties())
            {
                object value = property.GetValue(command, null);
                // Only properties declared with XmlAttribute are listed, so ...Specified flags and
                // ExecutionStatus never appear. Null values and false booleans are left out, and
                // true ones show as True. Ints and enums always appear: a SetField with only
                // FormType="139" also shows Row="0" and ValueType="String", in the order
                // reflection returns.
                if (property.IsDefined(typeof(XmlAttributeAttribute), false) && value != null && !(value is bool && !(bool)value))
                    sb.Append(" " + property.Name + "=\"" + value + "\"");
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// One Parameter child of CallModule; each attribute is null when absent.
    /// </summary>
    public class BXTestScriptCallModuleParameter
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Value { get; set; }
    }

    /// <summary>
    /// The serializer writes enum values by member name, as in Op="GreaterOrEqual", so renaming a
    /// member stops scripts that use the old name from reading. An absent attribute leaves the
    /// first member.
    /// </summary>
    public enum VariableType { String, Integer, Decimal, Date, Time }

    public enum FormModes { Add, Edit, Find, OK, Print, Update, View }

    public enum FieldValidationOperators { Equal, Different, Greater, GreaterOrEqual, Less, LessOrEqual, Negative, Expression }

    public enum CommentPosition { Center, TopLeft, TopRight, BottomLeft, BottomRight }

    public enum BXTestScriptSetFormPositionAutoPositionStrategy { Cascade, Center, FullScreen }
}
