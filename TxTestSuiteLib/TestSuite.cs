using System;
using System.Xml.Serialization;

namespace TxTestSuiteScript
{
    /// <summary>
    /// Root of a test suite file: groups of tests. Example:
    /// &lt;TestSuite&gt;&lt;TestGroup Name="Sales"&gt;&lt;Test Filename="Order.xml" Sets="smoke" /&gt;&lt;/TestGroup&gt;&lt;/TestSuite&gt;
    /// </summary>
    [XmlRoot("TestSuite")]
    public class TestSuite
    {
        [XmlElement("TestGroup", typeof(TestSuiteTestGroup))]
        public object[] Items { get; set; }
    }

    public class TestSuiteTestGroup
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlElement("Test", typeof(TestSuiteTestGroupTest))]
        public object[] Items { get; set; }
    }

    /// <summary>
    /// A script of the business-application executor (Filename), or a WinForm program
    /// (WinFormApplicationId: the path of its executable) with its WinTest scripts. Sets lists the
    /// names of the sets the test belongs to, separated by commas or spaces.
    /// </summary>
    public class TestSuiteTestGroupTest
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Filename { get; set; }

        [XmlAttribute]
        public bool Video { get; set; }

        [XmlAttribute]
        public string WinFormApplicationId { get; set; }

        [XmlAttribute]
        public string Sets { get; set; }

        [XmlElement("WinTest", typeof(TestSuiteTestGroupTestWinTest))]
        [XmlElement("WebTest", typeof(TestSuiteTestGroupTestWebTest))]
        public object[] Items { get; set; }
    }

    public class TestSuiteTestGroupTestWinTest
    {
        [XmlAttribute]
        public string Filename { get; set; }
    }

    public class TestSuiteTestGroupTestWebTest
    {
        [XmlAttribute]
        public string Filename { get; set; }
    }
}
